/*
 * Chooses one body from candidates described only by renderer kind, size and whether it sits under
 * the spells canvas. Callers build a list of Candidate values and get back an index into that same
 * list.
 */
using System.Collections.Generic;

namespace SpellBrigadeDash.Core;

// Choice of which child body to highlight is a pure decision, separated from the Unity
// renderer enumeration so it can run under the repo-local `dotnet` runtime, which has no
// Unity assemblies.
//
// Ranked by renderer kind (skinned above sprite above static mesh), then by world size.
// Candidates under the spells UI canvas, and candidates without a positive size, are
// disqualified before ranking.
public static class BodyPick
{
    public readonly struct Candidate
    {
        public Candidate(Kind kind, float size, bool underSpells)
        {
            Kind = kind;
            Size = size;
            UnderSpells = underSpells;
        }

        public Kind Kind { get; }

        // World-space size of the body.
        public float Size { get; }

        // Whether the body sits under the spells UI canvas.
        public bool UnderSpells { get; }
    }

    /// <summary>
    /// Declaration order matters: Best compares kinds with &gt;, so Skinned outranks Sprite and
    /// Sprite outranks Mesh through their underlying values.
    /// </summary>
    public enum Kind
    {
        // Static mesh.
        Mesh,

        // 2D sprite.
        Sprite,

        // Rigged mesh.
        Skinned,
    }

    // Index of the body to highlight, or -1 when no qualifying body is present.
    // Ties keep the earlier candidate.
    public static int Best(IReadOnlyList<Candidate> candidates)
    {
        int best = -1;
        for (int i = 0; i < candidates.Count; i++)
        {
            Candidate c = candidates[i];
            if (c.UnderSpells || c.Size <= 0f)
            {
                continue;
            }
            // The first qualifying candidate becomes the baseline, so a list in which every
            // candidate is disqualified keeps -1.
            if (best < 0)
            {
                best = i;
                continue;
            }
            Candidate b = candidates[best];
            // Kind is compared before size; e.g. a Mesh of size 5 followed by a Sprite of size 1
            // picks the Sprite.
            if (c.Kind > b.Kind || (c.Kind == b.Kind && c.Size > b.Size))
            {
                best = i;
            }
        }
        return best;
    }
}
