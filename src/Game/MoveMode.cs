namespace SpellBrigadeDash.Game;

internal enum MoveMode
{
    /// <summary>CharacterController.Move with a per-frame offset.</summary>
    CharacterController,
    Rigidbody2D,
    Rigidbody3D,
    Transform2D,
    Transform3D,
}
