// Stand-in only: one small level of the game, built by a host after the plug-in is loaded.
//   var level = StandInLevel.Build();                       // scene "Gameplay": a run
//   StandInLevel.Build(remote: true, WizardBody.CharacterController);
//   StandInLevel.LoadMenu();                                // scene "MainMenu": no run
// The level: a MainCamera; the local wizard at the origin facing +z (GameplayPlayer, identity, motor,
// health 100/100, stats, a "Body" (a skinned mesh; a sprite in 2D), a "SpellsCanvas" with a bigger spell icon, a FireVisualizer,
// "TeleportBurst" and "SpeedLines" particle systems) on layer "Player"; optionally a remote wizard
// (client 1) at (-4, 0, -3); a wall on "Obstacles" whose face is at x = 2; a walkable NavMesh over
// x, z in [-8, 8]; three enemies on "Enemies" (Goblin on the +z path at z = 1.5, one beside it at
// x = -2.5, a Slime far off); the shop (StoreManager, five game cards, string table "StoreItems");
// the escape menu (PauseMenuManager) holding the stats list (StatPanel_Player, six rows, table
// "PlayerStats"); the Trail spell (DAMAGE 10) and other balance objects; FMOD events and audio clips.
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;
using UnityEngine.VFX;

/// <summary>
/// Builds a small test scene for a host to drive. Build loads the "Gameplay" scene, names the three
/// layers and adds a walkable area, makes the shared assets on the first call only, and then adds
/// the camera, one or two wizards, the wall, the enemies, the shop and the pause menu. It returns a
/// StandInLevel whose fields point at the objects it made. WizardBody picks the physics body that
/// MakeWizard gives each wizard, and the owner id passed to MakeWizard is applied last through
/// SetOwner.
/// </summary>
public enum WizardBody { Rigidbody, CharacterController, Rigidbody2D }

public sealed class StandInLevel
{
    public const int PlayerLayer = 8, EnemyLayer = 9, ObstacleLayer = 10;
    public const string DashEvent = "event:/Player/SFX_Player_Dash", FireCastEvent = "event:/Elements/Fire/SFX_Element_Fire_Cast";

    public Camera Camera;
    public GameplayPlayer Wizard, Remote;
    public PlayerHealthContainer Health;
    public PlayerMotor Motor;
    public PlayerStats Stats;
    public Renderer Body;
    public FireVisualizer Fire;
    public ParticleSystem TeleportBurst, SpeedLines;
    public readonly List<Enemy> Enemies = new();
    public StoreManager Shop;
    public StoreItemDatabase Database;
    public StringTable ShopTexts;
    public StatPanel_Player StatsPanel;
    public PauseMenuManager PauseMenu;

    // Assets (objects without a GameObject) outlive scene loads, as loaded assets do.
    private static StoreItemDatabase _database;
    private static StringTable _shopTexts;
    private static readonly Dictionary<string, Sprite> Sprites = new();

    public static StandInLevel Build(bool remote = false, WizardBody body = WizardBody.Rigidbody)
    {
        EngineHost.LoadScene("Gameplay");
        LayerMask.SetLayerName(PlayerLayer, "Player");
        LayerMask.SetLayerName(EnemyLayer, "Enemies");
        LayerMask.SetLayerName(ObstacleLayer, "Obstacles");
        NavMesh.AddWalkableArea(-8f, -8f, 8f, 8f);
        // _database also works as the built-once flag. A second Build reuses the same database,
        // string tables, spell configurations, FMOD bank and clips instead of making duplicates.
        if (_database == null) BuildAssets();
        var level = new StandInLevel { Database = _database, ShopTexts = _shopTexts };

        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.transform.position = new Vector3(0f, 10f, -7f);
        cam.transform.rotation = Quaternion.Euler(55f, 0f, 0f);
        level.Camera = cam.AddComponent<Camera>();

        level.BuildWizard(body);
        if (remote) level.Remote = level.MakeWizard("Wizard (Remote)", new Vector3(-4f, 0f, -3f), body, 1).GetComponent<GameplayPlayer>();

        var wall = new GameObject("Wall") { layer = ObstacleLayer };
        wall.transform.position = new Vector3(2.5f, 1f, 0f);
        wall.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 8f);
        wall.AddComponent<BoxCollider2D>().size = new Vector2(1f, 8f);

        level.AddEnemy("Goblin", new Vector3(0f, 0f, 1.5f));
        level.AddEnemy("Goblin (1)", new Vector3(-2.5f, 0f, 1.5f));
        level.AddEnemy("Slime", new Vector3(-6f, 0f, 6f), 60f);

        new GameObject("MeteorDamageArea").AddComponent<MeteorDamageArea>().gameObject.SetActive(false);
        level.BuildShop();
        level.BuildPauseMenu();
        return level;
    }

    /// <summary>A scene with a camera and no wizard (no run).</summary>
    public static void LoadMenu()
    {
        EngineHost.LoadScene("MainMenu");
        new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
    }

    /// <summary>Makes every networked behaviour of a wizard owned by this client id (0 = this machine).</summary>
    public static void SetOwner(GameObject wizard, ulong clientId)
    {
        foreach (var nb in wizard.GetComponentsInChildren<NetworkBehaviour>(true)) nb.OwnerClientId = clientId;
    }

    private void AddEnemy(string name, Vector3 at, float hp = 100f)
    {
        var go = new GameObject(name) { layer = EnemyLayer };
        go.transform.position = at;
        var col = go.AddComponent<BoxCollider>();
        (col.center, col.size) = (new Vector3(0f, 0.6f, 0f), new Vector3(0.8f, 1.2f, 0.8f));
        var health = go.AddComponent<EnemyHealthContainer>();
        (health.maxHealth, health.MaxHealth, health.CurrentHealth) = (hp, hp, hp);
        var hitbox = go.AddComponent<Hitbox>();
        hitbox.HealthContainer = health;
        hitbox.colliders.Add(col);
        var enemy = go.AddComponent<Enemy>();
        enemy.hitbox = hitbox;
        Enemies.Add(enemy);
    }

    private void BuildWizard(WizardBody body)
    {
        var root = MakeWizard("Wizard", Vector3.zero, body, 0);
        Wizard = root.GetComponent<GameplayPlayer>();
        Health = Wizard.HealthContainer;
        Motor = root.GetComponent<PlayerMotor>();
        Stats = root.GetComponent<PlayerStats>();
        Body = root.transform.Find("Body").GetComponent<Renderer>();
        Fire = root.GetComponentInChildren<FireVisualizer>(true);
        TeleportBurst = root.transform.Find("TeleportBurst").GetComponent<ParticleSystem>();
        SpeedLines = root.transform.Find("SpeedLines").GetComponent<ParticleSystem>();
    }

    private GameObject MakeWizard(string name, Vector3 at, WizardBody body, ulong owner)
    {
        var root = new GameObject(name) { layer = PlayerLayer };
        root.transform.position = at;
        switch (body)
        {
            case WizardBody.CharacterController:
                var cc = root.AddComponent<CharacterController>();
                (cc.center, cc.radius, cc.height) = (new Vector3(0f, 0.8f, 0f), 0.3f, 1.6f);
                break;
            case WizardBody.Rigidbody2D:
                root.AddComponent<Rigidbody2D>();
                var c2 = root.AddComponent<BoxCollider2D>();
                (c2.offset, c2.size) = (new Vector2(0f, 0.8f), new Vector2(0.6f, 1.6f));
                break;
            default:
                root.AddComponent<Rigidbody>();
                var box = root.AddComponent<BoxCollider>();
                (box.center, box.size) = (new Vector3(0f, 0.8f, 0f), new Vector3(0.6f, 1.6f, 0.6f));
                break;
        }
        root.AddComponent<GameplayPlayer>();
        root.AddComponent<PlayerMotor>();
        root.AddComponent<PlayerHealthContainer>();
        var stats = root.AddComponent<PlayerStats>();
        stats.stats.Add(new PlayerStat(StatType.DAMAGE, StatCalculationType.Multiply, 0f));
        stats.stats.Add(new PlayerStat(StatType.ELEMENT_SIZE, StatCalculationType.Multiply, 0f));
        stats.stats.Add(new PlayerStat(StatType.MovementSpeed, StatCalculationType.Add, 5f));
        stats.stats.Add(new PlayerStat(StatType.Dodge, StatCalculationType.Add, 0f));
        stats.stats.Add(new PlayerStat(StatType.MaxHealth, StatCalculationType.Add, 100f));
        stats.stats.Add(new PlayerStat(StatType.Armor, StatCalculationType.Add, 0f));
        stats.equippedSpells.Add(SpellType.MAGIC_MISSILE);
        root.AddComponent<GameplayPlayerIdentity>().stats = stats;

        // The body: a skinned model in 3D, a sprite in 2D.
        var model = Child("Body", root, Vector3.zero);
        if (body == WizardBody.Rigidbody2D) model.AddComponent<SpriteRenderer>().sprite = MakeSprite("Wizard_Body", 24, 40, new Vector2(0.5f, 0f));
        else model.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh { name = "Wizard_Body", vertices = new[] { new Vector3(-0.3f, 0f, -0.3f), new Vector3(0.3f, 1.6f, 0.3f) } };
        var spells = Child("SpellsCanvas", root, new Vector3(0f, 2f, 0f));
        spells.AddComponent<RectTransform>();
        spells.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        Child("SpellIcon", spells, Vector3.zero).AddComponent<SpriteRenderer>().sprite = MakeSprite("Spell_Icon", 48, 48, new Vector2(0.5f, 0.5f));

        var fire = Child("FireVisualizer", root, new Vector3(0f, 0.5f, 0f)).AddComponent<FireVisualizer>();
        fire.effect = Child("Effect_Fire", fire.gameObject, Vector3.zero);
        fire.effect.AddComponent<VisualEffect>();
        fire.effect.SetActive(false);
        foreach (var fx in new[] { "TeleportBurst", "SpeedLines" })
        {
            var ps = Child(fx, root, new Vector3(0f, 0.6f, 0f));
            ps.AddComponent<ParticleSystem>();
            ps.AddComponent<ParticleSystemRenderer>();
        }
        // Ownership is set after all the components above are added, so every NetworkBehaviour on
        // the wizard gets it. One added later would keep its default id of 0.
        SetOwner(root, owner);
        return root;
    }

    private static void BuildAssets()
    {
        Table("PlayerStats", ("Stat_DAMAGE", "Damage"), ("Stat_ELEMENT_SIZE", "Spell Size"), ("Stat_MovementSpeed", "Speed"),
            ("Stat_Dodge", "Dodge"), ("Stat_MaxHealth", "Max HP"), ("Stat_Armor", "Armor"));
        _shopTexts = Table(StoreManager.TextTable,
            ("Card_Nimble_Title", "Nimble"), ("Card_Nimble_Desc", "+5 Dodge."),
            ("Card_Swift_Title", "Swift Boots"), ("Card_Swift_Desc", "+10% Movement Speed."),
            ("Card_Tough_Title", "Tough Skin"), ("Card_Tough_Desc", "+20 Max HP."),
            ("Card_Iron_Title", "Iron Robe"), ("Card_Iron_Desc", "+3 Armor."),
            ("Card_Lucky_Title", "Lucky Charm"), ("Card_Lucky_Desc", "+10 Luck."));

        var trail = new SpellConfiguration { name = "Spell_Trail", SpellType = SpellType.FIRE_TRAIL };
        trail.Stats.Add(new SpellStat(StatType.DAMAGE, 10f));
        trail.Stats.Add(new SpellStat(StatType.ELEMENT_SIZE, 1f));
        new SpellConfiguration { name = "Spell_MagicMissile", SpellType = SpellType.MAGIC_MISSILE }.Stats.Add(new SpellStat(StatType.DAMAGE, 8f));
        _ = new ElementEffectConfiguration { name = "ElementEffects" };
        _ = new LavaZoneConfiguration { name = "LavaZone" };

        _database = new StoreItemDatabase { name = "StoreItemDatabase" };
        void Card(string key, StatType stat, float value, RarityType rarity) =>
            _database.items.Add(new CharacterImprovementItem($"Card_{key}_Title", $"Card_{key}_Desc", stat, value, rarity, MakeSprite("Icon_" + key, 16, 16, new Vector2(0.5f, 0.5f)), 1e9f));
        Card("Nimble", StatType.Dodge, 5f, RarityType.Common);
        Card("Swift", StatType.MovementSpeed, 10f, RarityType.Common);
        Card("Tough", StatType.MaxHealth, 20f, RarityType.Rare);
        Card("Iron", StatType.Armor, 3f, RarityType.Epic);
        Card("Lucky", StatType.Luck, 10f, RarityType.Legendary);

        FMODUnity.RuntimeManager.StandInLoadBank("bank:/Master", "event:/Ambience/Amb_Wind_Dash_Loop", FireCastEvent,
            "event:/Music/Music_Battle_Loop", DashEvent, "event:/Player/SFX_Player_Footstep", "event:/UI/SFX_UI_Click");
        foreach (var (clip, seconds) in new[] { ("SFX_UI_Click", 0.1f), ("SFX_Player_Dash_Whoosh", 0.35f), ("SFX_Fire_Cast", 0.6f), ("Music_Battle_Loop", 90f) })
            AudioClip.Create(clip, (int)(seconds * 44100), 1, 44100, false);
        foreach (var group in new[] { "Master", "SFX", "Music" }) _ = new AudioMixerGroup { name = group };
    }

    private void BuildShop()
    {
        var checker = new IsStatApplicableChecker();
        foreach (var s in new[] { StatType.Armor, StatType.CriticalChance, StatType.CriticalDamage, StatType.Damage, StatType.Dodge, StatType.FireRate,
                     StatType.HealthRegeneration, StatType.Luck, StatType.MaxHealth, StatType.MovementSpeed, StatType.PickupRadius, StatType.Size, StatType.XPGain })
            checker.nonSpellStats.Add(s);

        Shop = new GameObject("StoreManager").AddComponent<StoreManager>();
        Shop.storeInventoryGeneratorFactory = new StoreInventoryGeneratorFactory { storeItemDatabase = Database, isStatApplicableChecker = checker };
        var canvas = Ui<Canvas>("StoreCanvas", null, new Vector2(1920f, 1080f));
        Shop.shopPanel = Ui<Image>("ShopPanel", canvas.transform, new Vector2(900f, 500f)).gameObject;
        Shop.cardTitles = Enumerable.Range(0, 3).Select(i => Ui<TextMeshProUGUI>("Card" + i, Shop.shopPanel.transform, new Vector2(260f, 360f))).ToArray();
        Shop.shopPanel.SetActive(false);
    }

    private void BuildPauseMenu()
    {
        var canvas = Ui<Canvas>("PauseMenu", null, new Vector2(1920f, 1080f));
        PauseMenu = canvas.gameObject.AddComponent<PauseMenuManager>();
        var panel = Ui<Image>("MenuPanel", canvas.transform, new Vector2(900f, 700f)).transform;
        PauseMenu.menuPanel = panel.gameObject;

        StatsPanel = Ui<StatPanel_Player>("StatsPanel", panel, new Vector2(340f, 460f));
        var list = Ui<VerticalLayoutGroup>("StatList", StatsPanel.transform, new Vector2(320f, 400f));
        (list.spacing, list.padding) = (6f, new RectOffset(8, 8, 8, 8));
        var rows = new List<PlayerStatEntry>();
        foreach (var stat in new[] { StatType.DAMAGE, StatType.ELEMENT_SIZE, StatType.MovementSpeed, StatType.Dodge, StatType.MaxHealth, StatType.Armor })
        {
            var row = Ui<PlayerStatEntry>("Stat_" + stat, list.transform, new Vector2(300f, 36f));
            (row.stat, row.source) = (stat, Stats);
            row.statIcon = Ui<Image>("Icon", row.transform, new Vector2(32f, 32f));
            row.statIcon.sprite = MakeSprite("StatIcon_" + stat, 16, 16, new Vector2(0.5f, 0.5f));
            var title = Ui<TextMeshProUGUI>("Title", row.transform, new Vector2(180f, 32f));
            row.statTitle = title.gameObject.AddComponent<LocalizeStringEvent>();
            row.statTitle.StandInText = title;
            row.statTitle.StringReference = new LocalizedString("PlayerStats", "Stat_" + stat);
            row.valueText = Ui<TextMeshProUGUI>("Value", row.transform, new Vector2(80f, 32f));
            rows.Add(row);
        }
        StatsPanel.entries = new Il2CppReferenceArray<PlayerStatEntry>(rows.ToArray());
        // The panel is switched off only after its rows are built, so the menu starts closed.
        panel.gameObject.SetActive(false);
    }

    private static StringTable Table(string collection, params (string Key, string Text)[] entries)
    {
        var table = StringTable.StandInCreate(collection);
        foreach (var (key, text) in entries) table.AddEntry(key, text);
        return table;
    }

    private static GameObject Child(string name, GameObject parent, Vector3 local)
    {
        var go = new GameObject(name) { layer = parent.layer };
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = local;
        return go;
    }

    // A UI object: RectTransform of this size plus the component (a root one is an overlay canvas).
    private static T Ui<T>(string name, Transform parent, Vector2 size) where T : Component
    {
        var go = new GameObject(name);
        var rt = go.AddComponent<RectTransform>();
        rt.sizeDelta = size;
        if (parent != null) rt.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    private static Sprite MakeSprite(string name, int w, int h, Vector2 pivot)
    {
        // A cached sprite is handed back only while it still compares non-null. Otherwise a new
        // sprite of the same name replaces the entry.
        if (Sprites.TryGetValue(name, out var kept) && kept != null) return kept;
        var sprite = Sprite.Create(new Texture2D(w, h) { name = name }, new Rect(0f, 0f, w, h), pivot, 32f);
        sprite.name = name;
        return Sprites[name] = sprite;
    }
}
