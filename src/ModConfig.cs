/*
 * Declares every user setting as a static BepInEx config entry, binds each one to its section,
 * key, default and optional range in Init, and then upgrades older config files in Migrate. Every
 * field is null until Init has run, so Init must be called once with the plugin's ConfigFile
 * before anything reads a setting. After that, the static fields are the shared state that the
 * rest of the mod reads through `.Value`. BaseStats and CardSettings copy the current values into
 * plain structs, turning the HP-cost percent into a fraction. DebugKeyPath, PrettyKey and
 * SplitList turn the raw strings into control paths, display labels and item arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using HarmonyLib;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Injection;
using SpellBrigadeDash.Core;
using SpellBrigadeDash.Controls;

namespace SpellBrigadeDash
{
    // Every option lives here, grouped into sections. Edit BepInEx/config/<guid>.cfg.
    internal static class ModConfig
    {
        // ---- Dash
        public static BepInEx.Configuration.ConfigEntry<float> Distance;
        public static BepInEx.Configuration.ConfigEntry<float> Duration;
        /// <summary>
        /// Stored as an int. Its Bind limits it to 1..6, and Migrate resets it to the default for
        /// configs older than version 2.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<int> Charges;
        public static BepInEx.Configuration.ConfigEntry<float> RechargeSeconds;
        /// <summary>
        /// The field name differs from the file key it is bound to ("IFrameGraceSeconds"). Code
        /// refers to the field, while users edit the key.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<float> IFrameGrace;
        public static BepInEx.Configuration.ConfigEntry<bool> PassThroughEnemies;
        public static BepInEx.Configuration.ConfigEntry<string> EnemyLayerHints;
        public static BepInEx.Configuration.ConfigEntry<float> InputBuffer;
        /// <summary>
        /// Held as a percent (0..50). BaseStats and CardSettings both divide it by 100, so the
        /// default 5 reaches the dash code as 0.05.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<float> HealthCostPercent;
        public static BepInEx.Configuration.ConfigEntry<string> BlockingLayers;
        public static BepInEx.Configuration.ConfigEntry<bool> StayOnNavMesh;

        // ---- Controls
        public static BepInEx.Configuration.ConfigEntry<string> KeyboardBinding;
        public static BepInEx.Configuration.ConfigEntry<string> GamepadBinding;
        public static BepInEx.Configuration.ConfigEntry<string> LegacyKey;
        public static BepInEx.Configuration.ConfigEntry<string> LegacyGamepadKey;

        // ---- Bar
        public static BepInEx.Configuration.ConfigEntry<bool> BarAutoHide;
        public static BepInEx.Configuration.ConfigEntry<float> BarHideDelay;
        public static BepInEx.Configuration.ConfigEntry<float> BarWidth;
        public static BepInEx.Configuration.ConfigEntry<float> BarHeight;
        public static BepInEx.Configuration.ConfigEntry<float> BarOffset;
        public static BepInEx.Configuration.ConfigEntry<float> BarScale;
        public static BepInEx.Configuration.ConfigEntry<string> BarFillColor;
        public static BepInEx.Configuration.ConfigEntry<string> BarChargingColor;
        public static BepInEx.Configuration.ConfigEntry<string> BarBackColor;
        public static BepInEx.Configuration.ConfigEntry<string> BarFlashColor;
        public static BepInEx.Configuration.ConfigEntry<string> BarEmptyColor;
        public static BepInEx.Configuration.ConfigEntry<int> BarSortingOrder;
        public static BepInEx.Configuration.ConfigEntry<bool> BarRounded;
        public static BepInEx.Configuration.ConfigEntry<string> BarSpriteName;

        // ---- Effects
        public static BepInEx.Configuration.ConfigEntry<bool> Afterimages;
        public static BepInEx.Configuration.ConfigEntry<float> AfterimageInterval;
        public static BepInEx.Configuration.ConfigEntry<float> AfterimageLifetime;
        public static BepInEx.Configuration.ConfigEntry<string> AfterimageColor;
        public static BepInEx.Configuration.ConfigEntry<string> AfterimageFadeColor;
        public static BepInEx.Configuration.ConfigEntry<bool> Sparkles;
        public static BepInEx.Configuration.ConfigEntry<string> SparkleColor;
        public static BepInEx.Configuration.ConfigEntry<string> SparkleFadeColor;
        public static BepInEx.Configuration.ConfigEntry<bool> SpeedStreaks;
        public static BepInEx.Configuration.ConfigEntry<string> StreakColor;
        public static BepInEx.Configuration.ConfigEntry<bool> DustPuff;
        public static BepInEx.Configuration.ConfigEntry<bool> DustPuffOnLanding;
        public static BepInEx.Configuration.ConfigEntry<string> DustColor;
        public static BepInEx.Configuration.ConfigEntry<bool> BarFeedback;
        public static BepInEx.Configuration.ConfigEntry<bool> RemoteAfterimages;
        public static BepInEx.Configuration.ConfigEntry<bool> GameTeleportBurst;
        public static BepInEx.Configuration.ConfigEntry<bool> GameSpeedLines;
        public static BepInEx.Configuration.ConfigEntry<bool> GameFireTrail;
        public static BepInEx.Configuration.ConfigEntry<float> GameFireScale;
        public static BepInEx.Configuration.ConfigEntry<string> GameFireTheme;

        // ---- Sound
        public static BepInEx.Configuration.ConfigEntry<bool> SoundEnabled;
        public static BepInEx.Configuration.ConfigEntry<string> SoundClipName;
        public static BepInEx.Configuration.ConfigEntry<string> SoundClipHints;
        public static BepInEx.Configuration.ConfigEntry<float> SoundVolume;
        public static BepInEx.Configuration.ConfigEntry<string> SoundFmodEvent;
        public static BepInEx.Configuration.ConfigEntry<string> BlazingFmodEvent;

        // ---- Upgrades (level-up shop cards)
        public static BepInEx.Configuration.ConfigEntry<string> UnlockRarity;
        public static BepInEx.Configuration.ConfigEntry<float> UnlockWeight;
        public static BepInEx.Configuration.ConfigEntry<string> ExtraChargeRarity;
        public static BepInEx.Configuration.ConfigEntry<int> ExtraChargeMaxStacks;
        public static BepInEx.Configuration.ConfigEntry<string> QuickRecoveryRarity;
        public static BepInEx.Configuration.ConfigEntry<int> QuickRecoveryMaxStacks;
        public static BepInEx.Configuration.ConfigEntry<float> QuickRecoveryPerStack;
        public static BepInEx.Configuration.ConfigEntry<string> LongStrideRarity;
        public static BepInEx.Configuration.ConfigEntry<int> LongStrideMaxStacks;
        public static BepInEx.Configuration.ConfigEntry<float> LongStridePerStack;
        public static BepInEx.Configuration.ConfigEntry<string> BlazingDashRarity;
        public static BepInEx.Configuration.ConfigEntry<float> BlazingDashDamage;
        public static BepInEx.Configuration.ConfigEntry<float> BlazingTrailSeconds;
        public static BepInEx.Configuration.ConfigEntry<string> EtherealStepRarity;
        public static BepInEx.Configuration.ConfigEntry<bool> ShopCards;
        public static BepInEx.Configuration.ConfigEntry<bool> StatsPanelRows;

        // ---- Multiplayer
        public static BepInEx.Configuration.ConfigEntry<bool> RemoteIFrames;
        public static BepInEx.Configuration.ConfigEntry<float> RemoteDashSpeedFactor;

        // ---- Game hooks (IL2CPP)
        public static BepInEx.Configuration.ConfigEntry<string> PlayerComponent;
        public static BepInEx.Configuration.ConfigEntry<string> LocalPlayerMembers;
        public static BepInEx.Configuration.ConfigEntry<string> DeadMembers;
        public static BepInEx.Configuration.ConfigEntry<string> DamageMethods;
        public static BepInEx.Configuration.ConfigEntry<bool> AutoDamageHooks;
        public static BepInEx.Configuration.ConfigEntry<string> HealthMembers;
        public static BepInEx.Configuration.ConfigEntry<string> MaxHealthMembers;
        public static BepInEx.Configuration.ConfigEntry<bool> DiscoveryEnabled;
        public static BepInEx.Configuration.ConfigEntry<bool> TraceLevelUpMethods;
        public static BepInEx.Configuration.ConfigEntry<int> TraceMaxMethods;

        // ---- Debug
        public static BepInEx.Configuration.ConfigEntry<bool> SafeMode;
        public static BepInEx.Configuration.ConfigEntry<float> HookDelaySeconds;
        public static BepInEx.Configuration.ConfigEntry<bool> StartRunWithDash;
        public static BepInEx.Configuration.ConfigEntry<bool> ShopCardTestMode;
        public static BepInEx.Configuration.ConfigEntry<bool> DebugHotkeys;
        public static BepInEx.Configuration.ConfigEntry<string> HotkeyModifier;
        public static BepInEx.Configuration.ConfigEntry<string> KeyReport;
        public static BepInEx.Configuration.ConfigEntry<string> KeyToggleDash;
        public static BepInEx.Configuration.ConfigEntry<string> KeyExtraCharge;
        public static BepInEx.Configuration.ConfigEntry<string> KeyQuickRecovery;
        public static BepInEx.Configuration.ConfigEntry<string> KeyLongStride;
        public static BepInEx.Configuration.ConfigEntry<string> KeyBlazingDash;
        public static BepInEx.Configuration.ConfigEntry<string> KeyEtherealStep;

        /// <summary>
        /// Bump when the defaults below change; Migrate resets the affected settings
        /// of older configs to the new defaults.
        /// </summary>
        private const int CurrentConfigVersion = 10;

        /// <summary>
        /// Records which defaults the file was last migrated to. Migrate compares it with
        /// CurrentConfigVersion and raises it to match.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<int> ConfigVersion;

        /// <summary>
        /// Each Bind returns the stored value if the file already has that section and key, and
        /// otherwise adds the entry with its default. The section and key strings are the identity
        /// in the file: renaming one makes BepInEx ignore the user's old value and start again from
        /// the default.
        /// </summary>
        public static void Init(BepInEx.Configuration.ConfigFile cfg)
        {
            // ---- Dash
            Distance = cfg.Bind("Dash", "Distance", 3.0f,
                new BepInEx.Configuration.ConfigDescription(
                    "How far one dash goes, in world units.",
                    new BepInEx.Configuration.AcceptableValueRange<float>(0.5f, 20f)));
            // The lower bound of 0.03 keeps the dash time above zero even if the file holds 0.
            Duration = cfg.Bind("Dash", "Duration", 0.12f,
                new BepInEx.Configuration.ConfigDescription(
                    "How long one dash takes, in seconds. Lower = snappier.",
                    new BepInEx.Configuration.AcceptableValueRange<float>(0.03f, 1.0f)));
            Charges = cfg.Bind("Dash", "Charges", 1,
                new BepInEx.Configuration.ConfigDescription(
                    "Bar segments once the dash is unlocked (before +1 Charge cards).",
                    new BepInEx.Configuration.AcceptableValueRange<int>(1, 6)));
            // The range allows 0. Migrate also moves a value of exactly 12 up to the current
            // default of 15 for configs older than version 6, but a user's own custom value is
            // kept.
            RechargeSeconds = cfg.Bind("Dash", "RechargeSeconds", 15f,
                new BepInEx.Configuration.ConfigDescription(
                    "Seconds to refill ONE segment (Quick Recovery cards make it faster).",
                    new BepInEx.Configuration.AcceptableValueRange<float>(0f, 60f)));
            IFrameGrace = cfg.Bind("Dash", "IFrameGraceSeconds", 0.08f,
                new BepInEx.Configuration.ConfigDescription(
                    "Extra invulnerability after the dash ends (the dash itself is always invulnerable).",
                    new BepInEx.Configuration.AcceptableValueRange<float>(0f, 1.0f)));
            // Overloads without a ConfigDescription take the description as a plain string and
            // apply no range, so any value of the type is accepted.
            PassThroughEnemies = cfg.Bind("Dash", "PassThroughEnemies", false,
                "If true, enemies never stop a dash. If false, the dash collides with whatever your wizard collides with while walking.");
            EnemyLayerHints = cfg.Bind("Dash", "EnemyLayerHints", "enemy,enemies,monster,mob",
                "Comma-separated words. Physics layers whose name contains one of them count as 'enemy' for PassThroughEnemies.");
            InputBuffer = cfg.Bind("Dash", "InputBufferSeconds", 0.10f,
                new BepInEx.Configuration.ConfigDescription(
                    "Pressing dash this long before the current dash ends queues the next one.",
                    new BepInEx.Configuration.AcceptableValueRange<float>(0f, 0.5f)));
            // Layer names stay as one comma-separated string here; splitting them into a list is
            // left to the reader of the entry (see SplitList).
            BlockingLayers = cfg.Bind("Dash", "BlockingLayers", "Obstacles,TargetableObstacles",
                "Comma-separated physics layer names that stop a dash (3D). The game's walls and rocks are on 'Obstacles'. Empty = use the collision matrix.");
            StayOnNavMesh = cfg.Bind("Dash", "StayOnNavMesh", true,
                "Stop the dash at the edge of the walkable area (the NavMesh), so you can't dash out of the arena.");
            // Bound last in the Dash section even though the field is declared earlier. Field
            // order and Bind order are independent.
            HealthCostPercent = cfg.Bind("Dash", "HealthCostPercent", 5f,
                new BepInEx.Configuration.ConfigDescription(
                    "Percent of max HP each dash costs until you pick the Legendary 'Ethereal Step' card. Never takes your last HP. 0 = free.",
                    new BepInEx.Configuration.AcceptableValueRange<float>(0f, 50f)));

            // ---- Controls
            KeyboardBinding = cfg.Bind("Controls", "KeyboardBinding", "<Keyboard>/space",
                "Input System control path for the keyboard dash key, e.g. <Keyboard>/space, <Keyboard>/leftAlt, <Mouse>/rightButton. (Not Shift: the game uses it for the stats panel.)");
            GamepadBinding = cfg.Bind("Controls", "GamepadBinding", "<Gamepad>/leftShoulder",
                "Input System control path for the gamepad dash button, e.g. <Gamepad>/leftShoulder, <Gamepad>/leftTrigger, <Gamepad>/buttonEast. Empty = no gamepad dash.");
            // A KeyCode name kept as text. Nothing here checks that it names a real KeyCode.
            LegacyKey = cfg.Bind("Controls", "LegacyKey", "Space",
                "Only used if the game doesn't use Unity's new Input System: a UnityEngine.KeyCode name.");
            LegacyGamepadKey = cfg.Bind("Controls", "LegacyGamepadKey", "JoystickButton4",
                "Only used if the game doesn't use Unity's new Input System: KeyCode for the gamepad button (JoystickButton4 = LB on Xbox pads).");

            // ---- Bar
            BarAutoHide = cfg.Bind("Bar", "AutoHide", true,
                "Fade the bar out when all charges are full.");
            BarHideDelay = cfg.Bind("Bar", "HideDelaySeconds", 1.0f,
                "How long the bar stays visible after it is full again.");
            // The pixel sizes have no range, so any float, including zero or a negative number, is
            // accepted as typed.
            BarWidth = cfg.Bind("Bar", "Width", 56f,
                "Total bar width in pixels at 1080p.");
            BarHeight = cfg.Bind("Bar", "Height", 8f,
                "Bar height in pixels at 1080p.");
            BarOffset = cfg.Bind("Bar", "OffsetBelowFeet", 14f,
                "Pixels (at 1080p) between the wizard's feet and the bar.");
            BarScale = cfg.Bind("Bar", "Scale", 1f,
                new BepInEx.Configuration.ConfigDescription(
                    "Overall bar size multiplier.",
                    new BepInEx.Configuration.AcceptableValueRange<float>(0.25f, 4f)));
            // Colours are stored as text and are not checked here. A malformed string reaches
            // whoever parses it unchanged.
            BarFillColor = cfg.Bind("Bar", "FillColor", "#B57BFFFF",
                "Colour of full segments (#RRGGBB or #RRGGBBAA).");
            BarChargingColor = cfg.Bind("Bar", "ChargingColor", "#6A45B8FF",
                "Colour of the segment that is refilling.");
            // The file key is "BackgroundColor", not the field name.
            BarBackColor = cfg.Bind("Bar", "BackgroundColor", "#150C26D0",
                "Background / frame colour.");
            BarFlashColor = cfg.Bind("Bar", "FlashColor", "#FFFFFFFF",
                "Flash colour when a segment refills.");
            BarEmptyColor = cfg.Bind("Bar", "EmptyPressColor", "#FF4A4AFF",
                "Flash colour when you press dash with no charges.");
            // A signed int with no range. The default of -50 is negative on purpose, as the
            // description explains.
            BarSortingOrder = cfg.Bind("Bar", "SortingOrder", -50,
                "Canvas sorting order. Negative = drawn below the game's own UI (menus cover the bar). Raise it if the bar is hidden behind the HUD.");
            BarRounded = cfg.Bind("Bar", "Rounded", true,
                "Rounded (pill-shaped) frame and segments, like the game's own bars.");
            // Empty by default, so a fresh config uses the built-in shape.
            BarSpriteName = cfg.Bind("Bar", "GameSpriteName", "",
                "Optional: name of one of the game's own UI sprites to draw the bar with (see section 15 of the discovery report). Empty = built-in rounded shape.");

            // ---- Effects
            Afterimages = cfg.Bind("Effects", "Afterimages", true,
                "Leave fading copies of the wizard along the dash path.");
            AfterimageInterval = cfg.Bind("Effects", "AfterimageInterval", 0.02f,
                "Seconds between afterimages during a dash.");
            AfterimageLifetime = cfg.Bind("Effects", "AfterimageLifetime", 0.35f,
                "Seconds an afterimage takes to fade.");
            // The alpha byte of this colour sets the starting opacity. AfterimageFadeColor, bound
            // next, is the end colour of the fade.
            AfterimageColor = cfg.Bind("Effects", "AfterimageColor", "#F0C8FFD8",
                "Afterimage colour when it appears (alpha = starting opacity). It glows from this...");
            AfterimageFadeColor = cfg.Bind("Effects", "AfterimageFadeColor", "#6A2CFF00",
                "...to this colour as it fades out.");
            Sparkles = cfg.Bind("Effects", "Sparkles", true,
                "Arcane sparkles left along the dash path, plus a small burst on landing.");
            SparkleColor = cfg.Bind("Effects", "SparkleColor", "#FFE0FFFF",
                "Sparkle colour when it appears.");
            SparkleFadeColor = cfg.Bind("Effects", "SparkleFadeColor", "#9B5CFFFF",
                "Sparkle colour as it twinkles out.");
            SpeedStreaks = cfg.Bind("Effects", "SpeedStreaks", true,
                "Thin light streaks behind the wizard while dashing.");
            StreakColor = cfg.Bind("Effects", "StreakColor", "#D2A8FFC0",
                "Speed streak colour.");
            DustPuff = cfg.Bind("Effects", "DustPuff", true,
                "Dust burst where the dash starts.");
            DustPuffOnLanding = cfg.Bind("Effects", "DustPuffOnLanding", true,
                "Smaller dust burst where the dash ends.");
            DustColor = cfg.Bind("Effects", "DustColor", "#E2D6F2F0",
                "Dust colour.");
            BarFeedback = cfg.Bind("Effects", "BarFeedback", true,
                "Segments flash when refilled; the bar shakes red on an empty press.");
            RemoteAfterimages = cfg.Bind("Effects", "RemoteAfterimages", true,
                "Show afterimages when other (modded) players dash.");
            GameTeleportBurst = cfg.Bind("Effects", "GameTeleportBurst", true,
                "Also play the game's own teleport sparkle burst when you dash.");
            GameSpeedLines = cfg.Bind("Effects", "GameSpeedLines", true,
                "Also show the game's own fast-running speed lines during the dash.");
            GameFireTrail = cfg.Bind("Effects", "GameFireTrail", true,
                "Blazing Dash leaves the game's own fire (the burning effect wizards get) along the path. Off = the mod's own sprite flames.");
            // Limited to 0.2..3. A value of 1 is the size of the fire on a burning wizard.
            GameFireScale = cfg.Bind("Effects", "GameFireScale", 0.9f,
                new BepInEx.Configuration.ConfigDescription(
                    "Size of each game fire in the Blazing Dash trail (1 = as big as on a burning wizard).",
                    new BepInEx.Configuration.AcceptableValueRange<float>(0.2f, 3f)));
            // Free text with no range or list check, so a misspelled theme name is stored as
            // typed.
            GameFireTheme = cfg.Bind("Effects", "GameFireTheme", "Fire",
                "Which of the game's fire looks the trail uses: Fire, or FireDouble (the game's stronger double-fire look).");

            // ---- Sound
            SoundEnabled = cfg.Bind("Sound", "Enabled", true,
                "Play a sound on dash, reusing one of the game's own sounds.");
            SoundClipName = cfg.Bind("Sound", "ClipName", "",
                "Exact AudioClip name to use (see the discovery report for the list). Empty = pick automatically using ClipNameHints.");
            SoundClipHints = cfg.Bind("Sound", "ClipNameHints", "dash,dodge,blink,teleport,whoosh,woosh,swoosh,swish",
                "Comma-separated words, in priority order, used to pick a game sound automatically.");
            SoundVolume = cfg.Bind("Sound", "Volume", 0.7f,
                new BepInEx.Configuration.ConfigDescription(
                    "Dash sound volume (Unity audio only; FMOD events use the game's volume).",
                    new BepInEx.Configuration.AcceptableValueRange<float>(0f, 1f)));
            // The literal "auto" is the default and selects automatic matching. Any other text is
            // taken as an exact event path.
            SoundFmodEvent = cfg.Bind(
                "Sound", "FmodEvent", "auto",
                "The game plays sound through FMOD. 'auto' = pick an event whose path matches ClipNameHints. Or an exact path like event:/... (section 17 of the discovery report lists them all).");
            // An empty string turns this extra sound off.
            BlazingFmodEvent = cfg.Bind(
                "Sound", "BlazingFmodEvent", "event:/Elements/Fire/SFX_Element_Fire_Cast",
                "Extra FMOD event played when a Blazing Dash lights its trail (the game's fire-spell cast sound). Empty = none.");

            // ---- Upgrades
            UnlockRarity = cfg.Bind("Upgrades", "DashUnlockRarity", "Epic",
                "Rarity of the card that unlocks the dash (the game's rarity name).");
            // Migrate raises a stored weight of exactly 1 to the current default of 5 for configs
            // older than version 9. Any other value the user set is left alone.
            UnlockWeight = cfg.Bind("Upgrades", "DashUnlockWeight", 5f,
                "Copies of the Dash card in the level-up shop (1 = as likely as any one game card of its rarity). 5 by default: with 1, an Epic Dash card showed up about once in three runs. The upgrade cards have one copy each.");
            ExtraChargeRarity = cfg.Bind("Upgrades", "ExtraChargeRarity", "Legendary",
                "Rarity of '+1 Dash Charge'.");
            ExtraChargeMaxStacks = cfg.Bind("Upgrades", "ExtraChargeMaxStacks", 2,
                "How many times '+1 Dash Charge' can be taken per run.");
            QuickRecoveryRarity = cfg.Bind("Upgrades", "QuickRecoveryRarity", "Epic",
                "Rarity of 'Quick Recovery'.");
            QuickRecoveryMaxStacks = cfg.Bind("Upgrades", "QuickRecoveryMaxStacks", 3,
                "How many times 'Quick Recovery' can be taken per run.");
            // A fraction per stack. With the defaults, three stacks add 3 × 0.25 = 0.75, which is
            // 75% faster refill.
            QuickRecoveryPerStack = cfg.Bind("Upgrades", "QuickRecoveryPerStack", 0.25f,
                "Refill-rate bonus per 'Quick Recovery' (0.25 = 25% faster).");
            LongStrideRarity = cfg.Bind("Upgrades", "LongStrideRarity", "Epic",
                "Rarity of 'Long Stride'.");
            LongStrideMaxStacks = cfg.Bind("Upgrades", "LongStrideMaxStacks", 2,
                "How many times 'Long Stride' can be taken per run.");
            // A fraction per stack. With the defaults, two stacks add 2 × 0.30 = 0.60, which is
            // 60% more distance.
            LongStridePerStack = cfg.Bind("Upgrades", "LongStridePerStack", 0.30f,
                "Distance bonus per 'Long Stride' (0.30 = 30% farther).");
            BlazingDashRarity = cfg.Bind("Upgrades", "BlazingDashRarity", "Legendary",
                "Rarity of 'Blazing Dash'.");
            // 0 is the default and means the game's own Trail damage. Migrate resets a stored
            // value of exactly 15 to 0 for configs older than version 7.
            BlazingDashDamage = cfg.Bind("Upgrades", "BlazingDashDamage", 0f,
                "Fire damage per tick (every 0.5 s) to enemies in the Blazing Dash trail, before your Damage % and crits. 0 = the same as the game's own Trail spell (recommended).");
            BlazingTrailSeconds = cfg.Bind("Upgrades", "BlazingTrailSeconds", 1.5f,
                "How long the Blazing Dash trail stays on the ground.");
            EtherealStepRarity = cfg.Bind("Upgrades", "EtherealStepRarity", "Legendary",
                "Rarity of 'Ethereal Step' (dashes stop costing HP).");
            ShopCards = cfg.Bind("Upgrades", "ShopCards", true,
                "Offer the dash cards in the game's own level-up shop (as character cards at the rarities above).");
            StatsPanelRows = cfg.Bind("Upgrades", "StatsPanelRows", true,
                "Show the dash's stats (charges, recharge, distance, HP cost, Blazing Dash) as rows in the game's stats list (Escape screen and the hold-to-show stats panel).");

            // ---- Multiplayer
            RemoteIFrames = cfg.Bind("Multiplayer", "RemoteIFrames", false,
                "Also protect OTHER players while they dash, detected from their movement. Off: The Spell Brigade applies damage on each player's own PC, so their own mod already protects them.");
            // Compared against dash speed as a fraction, and limited to 0.2..1.5.
            RemoteDashSpeedFactor = cfg.Bind("Multiplayer", "RemoteDashSpeedFactor", 0.8f,
                new BepInEx.Configuration.ConfigDescription(
                    "A remote wizard moving faster than this fraction of dash speed counts as dashing.",
                    new BepInEx.Configuration.AcceptableValueRange<float>(0.2f, 1.5f)));

            // ---- Game hooks
            PlayerComponent = cfg.Bind("GameHooks", "PlayerComponent", "GameplayPlayer",
                "Class name of the component on the player wizard (e.g. PlayerController). 'auto' = guess by name. See the discovery report.");
            // A long comma-separated list in the form SplitList breaks apart. Spaces around the
            // commas are trimmed and empty items dropped.
            LocalPlayerMembers = cfg.Bind("GameHooks", "LocalPlayerMembers",
                "isLocalPlayer,IsLocalPlayer,IsLocal,isLocal,IsOwner,isOwner,IsOwned,isOwned,IsMine,isMine,hasAuthority,HasAuthority,HasInputAuthority,IsLocallyControlled,isLocallyControlled",
                "Bool fields/properties checked (on any component of the wizard) to tell YOUR wizard apart from other players.");
            // A leading "!" inverts a member's meaning, so "!IsAlive" counts as dead when IsAlive
            // is false.
            DeadMembers = cfg.Bind("GameHooks", "DeadMembers",
                "isGhost,IsGhost,IsDead,isDead,Dead,dead,IsDowned,isDowned,Downed,downed,IsKnockedOut,!IsAlive,!isAlive",
                "Bool members that mean 'can't dash right now'. Prefix with ! to invert (e.g. !IsAlive).");
            // Uses ';' between entries and ':' inside each one, so it is split with
            // SplitList(value, ';') instead of the default comma.
            DamageMethods = cfg.Bind("GameHooks", "DamageMethods",
                "PlayerHealthContainer:TakeDamage;PlayerHealthContainer:RemoveHealthOnOwner",
                "Extra damage methods to block during i-frames, as Type:Method separated by ';' (e.g. PlayerHealth:TakeDamage). Always applied.");
            AutoDamageHooks = cfg.Bind("GameHooks", "AutoDamageHooks", false,
                "Automatically hook methods named like TakeDamage/OnHit on the wizard's components for i-frames.");
            HealthMembers = cfg.Bind("GameHooks", "HealthMembers",
                "CurrentHealth,currentHealth,curHealth,health,Health,currentHp,CurrentHp,CurrentHP,hp,HP,Hp,_health,m_Health,_currentHealth,currentLife,CurrentLife",
                "Numeric fields/properties (on the wizard's components) that hold CURRENT HP, used for the dash's HP cost. First match wins.");
            MaxHealthMembers = cfg.Bind("GameHooks", "MaxHealthMembers",
                "MaxHealth,maxHealth,maxHp,MaxHp,MaxHP,maxHP,_maxHealth,m_MaxHealth,maxLife,MaxLife,totalHealth,TotalHealth",
                "Numeric fields/properties that hold MAX HP.");
            // Bound under the "Discovery" section even though the field is declared with the game
            // hooks. Migrate switches it off when upgrading any older config.
            DiscoveryEnabled = cfg.Bind("Discovery", "Enabled", false,
                "Diagnostics for the mod's author, OFF by default: write BepInEx/SpellBrigadeDash-discovery.txt (game classes, damage numbers, upgrade types...) when a run starts and on the report hotkey, and log extra detail to BepInEx/SpellBrigadeDash.log (shop contents, stats panel layout, enemy health, fire damage summaries).");
            TraceLevelUpMethods = cfg.Bind("Discovery", "TraceLevelUpMethods", false,
                "Developer tool, OFF: patches game methods to log when they run. It crashed the game at level-up in 0.3.0 (merged method bodies), so it now skips risky methods, but leave it off unless asked.");
            TraceMaxMethods = cfg.Bind("Discovery", "TraceMaxMethods", 40,
                "Maximum number of game methods traced (level-up shop classes first).");

            // ---- Debug
            SafeMode = cfg.Bind("Debug", "SafeMode", false,
                "If the game crashes with the mod: turn this on. No Harmony patches at all (no i-frames, no tracing), only dash + bar + effects. Tells us whether the crash comes from the patches. BepInEx/SpellBrigadeDash.log names the last step before a crash.");
            HookDelaySeconds = cfg.Bind("Debug", "HookDelaySeconds", 3.0f,
                "Seconds after your wizard appears before the i-frame damage hooks are installed.");
            StartRunWithDash = cfg.Bind("Debug", "StartRunWithDash", false,
                "Test aid: give the dash at the start of every run instead of waiting for the Dash card in the level-up shop.");
            ShopCardTestMode = cfg.Bind("Debug", "ShopCardTestMode", false,
                "Test aid: the dash cards are Common and much more likely in the level-up shop, so they show up at the first level-up.");
            // Migrate switches this off when upgrading any older config, like DiscoveryEnabled.
            DebugHotkeys = cfg.Bind("Debug", "Hotkeys", false,
                "Test aid, OFF by default. Debug hotkeys (hold the modifier, then press the key). Defaults: Left Ctrl + 1 = discovery report, + 2 = toggle dash, + 3 = +1 Charge, + 4 = Quick Recovery, + 5 = Long Stride, + 6 = Blazing Dash, + 7 = Ethereal Step.");
            HotkeyModifier = cfg.Bind("Debug", "HotkeyModifier", "<Keyboard>/leftCtrl",
                "Key that must be held for the debug hotkeys. Empty = no modifier. Input System control path, e.g. <Keyboard>/1, <Keyboard>/k, <Keyboard>/numpad1, <Keyboard>/f6.");
            // All the debug key entries are read through DebugKeyPath, which maps each DebugKey
            // value to one of them.
            KeyReport = cfg.Bind("Debug", "KeyWriteReport", "<Keyboard>/1",
                "Write the discovery report now. Input System control path, e.g. <Keyboard>/1, <Keyboard>/k, <Keyboard>/numpad1, <Keyboard>/f6.");
            KeyToggleDash = cfg.Bind("Debug", "KeyToggleDash", "<Keyboard>/2",
                "Lock / unlock the dash. Input System control path, e.g. <Keyboard>/1, <Keyboard>/k, <Keyboard>/numpad1, <Keyboard>/f6.");
            KeyExtraCharge = cfg.Bind("Debug", "KeyExtraCharge", "<Keyboard>/3",
                "Apply the '+1 Dash Charge' card. Input System control path, e.g. <Keyboard>/1, <Keyboard>/k, <Keyboard>/numpad1, <Keyboard>/f6.");
            KeyQuickRecovery = cfg.Bind("Debug", "KeyQuickRecovery", "<Keyboard>/4",
                "Apply the 'Quick Recovery' card. Input System control path, e.g. <Keyboard>/1, <Keyboard>/k, <Keyboard>/numpad1, <Keyboard>/f6.");
            KeyLongStride = cfg.Bind("Debug", "KeyLongStride", "<Keyboard>/5",
                "Apply the 'Long Stride' card. Input System control path, e.g. <Keyboard>/1, <Keyboard>/k, <Keyboard>/numpad1, <Keyboard>/f6.");
            KeyBlazingDash = cfg.Bind("Debug", "KeyBlazingDash", "<Keyboard>/6",
                "Apply the 'Blazing Dash' card. Input System control path, e.g. <Keyboard>/1, <Keyboard>/k, <Keyboard>/numpad1, <Keyboard>/f6.");
            KeyEtherealStep = cfg.Bind("Debug", "KeyEtherealStep", "<Keyboard>/7",
                "Apply the 'Ethereal Step' card (dashes stop costing HP). Input System control path, e.g. <Keyboard>/1, <Keyboard>/k, <Keyboard>/numpad1, <Keyboard>/f6.");

            // Defaults to 0, so a brand-new file, or one without this key, counts as the oldest
            // version and passes through every branch of Migrate.
            ConfigVersion = cfg.Bind("Internal", "ConfigVersion", 0,
                "Used by the mod to update old settings. Don't edit.");
            // Must run after every Bind above, because Migrate reads and resets those entries.
            // Calling it earlier would hit null fields.
            Migrate(cfg);
        }

        /// <summary>
        /// When the stored config version is older than the current one, the settings
        /// whose defaults changed since then are reset to the new defaults.
        /// </summary>
        private static void Migrate(BepInEx.Configuration.ConfigFile cfg)
        {
            // The version saved in the file, or 0 if the key was just created.
            int stored = ConfigVersion.Value;
            // Already current, or newer than this build knows: the file is left exactly as it is
            // and nothing is saved.
            if (stored >= CurrentConfigVersion)
            {
                return;
            }

            // Collects entries to reset. The version checks below add up, so a version-3 file
            // collects everything from the "< 4" check onward.
            var changed = new List<BepInEx.Configuration.ConfigEntryBase>();
            // Configs from before version 2 get their binding, charge, bar and afterimage settings
            // reset. On a fresh file these already hold their defaults, so resetting them changes
            // nothing.
            if (stored < 2)
            {
                changed.AddRange(new BepInEx.Configuration.ConfigEntryBase[]
                {
                    KeyboardBinding, LegacyKey, Charges, RechargeSeconds,
                    BarHeight, BarFillColor, BarChargingColor, BarBackColor,
                    AfterimageInterval, AfterimageLifetime, AfterimageColor, DustColor,
                });
            }

            if (stored < 3)
            {
                changed.AddRange(new BepInEx.Configuration.ConfigEntryBase[]
                {
                    PlayerComponent, DeadMembers, RemoteIFrames, RemoteDashSpeedFactor, SoundClipHints, TraceMaxMethods,
                });
            }

            // TraceLevelUpMethods is also listed in the "< 5" block, so a file below version 4
            // adds it twice. Setting the same default twice leaves the same result.
            if (stored < 4)
            {
                changed.Add(TraceLevelUpMethods);
            }

            if (stored < 5)
            {
                changed.AddRange(new BepInEx.Configuration.ConfigEntryBase[]
                {
                    TraceLevelUpMethods, DamageMethods, AutoDamageHooks,
                    HealthMembers, MaxHealthMembers,
                });
            }

            // This reset depends on the stored value. For example, stored = 5 with RechargeSeconds
            // = 12 resets it to 15, but RechargeSeconds = 10 is kept. The 0.001 tolerance avoids
            // an exact float comparison.
            if (stored < 6 && Math.Abs(RechargeSeconds.Value - 12f) < 0.001f)
            {
                changed.Add(RechargeSeconds);
            }

            // Only a value of exactly 15, give or take the 0.001 tolerance, is treated as the old
            // default and reset to the current default of 0.
            if (stored < 7 && Math.Abs(BlazingDashDamage.Value - 15f) < 0.001f)
            {
                changed.Add(BlazingDashDamage);
            }

            // Test aids are reset only when they are on. Since their default is false, resetting
            // them turns them off.
            if (stored < 8)
            {
                // Version 8 switches the test aids back off.
                if (StartRunWithDash.Value)
                {
                    changed.Add(StartRunWithDash);
                }

                if (ShopCardTestMode.Value)
                {
                    changed.Add(ShopCardTestMode);
                }
            }

            // A weight of 1 goes back to the current default of 5. Any other weight counts as the
            // user's own choice and stays.
            if (stored < 9 && Math.Abs(UnlockWeight.Value - 1f) < 0.001f)
            {
                changed.Add(UnlockWeight);
            }

            // The early return above makes this true whenever execution gets here, so every
            // upgrade of an older config turns diagnostics and debug hotkeys off if they were on.
            if (stored < CurrentConfigVersion)
            {
                if (DiscoveryEnabled.Value)
                {
                    changed.Add(DiscoveryEnabled);
                }

                if (DebugHotkeys.Value)
                {
                    changed.Add(DebugHotkeys);
                }
            }

            foreach (BepInEx.Configuration.ConfigEntryBase entry in changed)
            {
                // BoxedValue lets one loop set entries of different types. DefaultValue is the
                // default passed to Bind in Init.
                entry.BoxedValue = entry.DefaultValue;
            }

            // The version is raised only after the resets. Save then writes the file, so the next
            // launch returns early at the version check.
            ConfigVersion.Value = CurrentConfigVersion;
            cfg.Save();
            // The count is the number of list entries, including any entry added more than once.
            ModLog.Info($"Config updated to version {CurrentConfigVersion} ({changed.Count} setting(s) reset to the new defaults).");
        }

        /// <summary>
        /// Returns the raw control path as stored, for example "&lt;Keyboard&gt;/3". Pass it to
        /// PrettyKey to get a label to show.
        /// </summary>
        public static string DebugKeyPath(DebugKey key)
        {
            // Every DebugKey not listed below, EtherealStep included, falls through to
            // KeyEtherealStep.
            return key switch
            {
                DebugKey.Report => KeyReport.Value,
                DebugKey.ToggleDash => KeyToggleDash.Value,
                DebugKey.ExtraCharge => KeyExtraCharge.Value,
                DebugKey.QuickRecovery => KeyQuickRecovery.Value,
                DebugKey.LongStride => KeyLongStride.Value,
                DebugKey.BlazingDash => KeyBlazingDash.Value,
                _ => KeyEtherealStep.Value,
            };
        }

        /// <summary>
        /// Friendly name for a control path: the last path component, with spaces
        /// added between camelCase words (leftShoulder -> "Left Shoulder").
        /// </summary>
        public static string PrettyKey(string path)
        {
            // Keeps the text after the last '/'. For example, "<Gamepad>/leftShoulder" gives
            // "leftShoulder", and a path without a slash is used whole. A null path throws here.
            string name = path.Contains('/') ? path.Substring(path.LastIndexOf('/') + 1) : path;
            // "" and paths ending in '/', such as "<Keyboard>/", leave nothing to show.
            if (name.Length == 0)
            {
                return "(none)";
            }

            // Inserts a space wherever a lowercase letter is followed by an uppercase letter or a
            // digit. "leftCtrl" becomes "left Ctrl" and "numpad1" becomes "numpad 1";
            // all-lowercase names such as "space" stay unchanged.
            string spaced = System.Text.RegularExpressions.Regex.Replace(
                name, "(?<=[a-z])(?=[A-Z0-9])", " ");
            // Capitalises only the first character. "left Shoulder" becomes "Left Shoulder"; the
            // rest of the text keeps its case.
            return char.ToUpperInvariant(spaced[0]) + spaced.Substring(1);
        }

        /// <summary>
        /// Copies the current values into a new struct. A setting changed later is not reflected
        /// until BaseStats is called again.
        /// </summary>
        public static DashBaseStats BaseStats()
        {
            // HealthCostFraction is the only derived field. For example, HealthCostPercent 5
            // becomes 0.05, and the range cap of 50 becomes 0.5.
            return new DashBaseStats
            {
                Distance = Distance.Value,
                Duration = Duration.Value,
                Charges = Charges.Value,
                RechargeSeconds = RechargeSeconds.Value,
                IFrameGraceSeconds = IFrameGrace.Value,
                QuickRecoveryPerStack = QuickRecoveryPerStack.Value,
                LongStridePerStack = LongStridePerStack.Value,
                HealthCostFraction = HealthCostPercent.Value / 100f,
            };
        }

        /// <summary>
        /// Like BaseStats, this is a snapshot of the current values. It computes HealthCostFraction
        /// the same way, so both structs agree on the HP cost.
        /// </summary>
        public static DashCardSettings CardSettings()
        {
            return new DashCardSettings
            {
                UnlockRarity = UnlockRarity.Value,
                UnlockWeight = UnlockWeight.Value,
                ExtraChargeRarity = ExtraChargeRarity.Value,
                ExtraChargeMaxStacks = ExtraChargeMaxStacks.Value,
                QuickRecoveryRarity = QuickRecoveryRarity.Value,
                QuickRecoveryMaxStacks = QuickRecoveryMaxStacks.Value,
                QuickRecoveryPerStack = QuickRecoveryPerStack.Value,
                LongStrideRarity = LongStrideRarity.Value,
                LongStrideMaxStacks = LongStrideMaxStacks.Value,
                LongStridePerStack = LongStridePerStack.Value,
                BlazingDashRarity = BlazingDashRarity.Value,
                BlazingDashDamage = BlazingDashDamage.Value,
                EtherealStepRarity = EtherealStepRarity.Value,
                HealthCostFraction = HealthCostPercent.Value / 100f,
            };
        }

        /// <summary>
        /// Splits on one separator character, comma by default. A null value throws when Split is
        /// called.
        /// </summary>
        public static string[] SplitList(string value, char sep = ',')
        {
            // TrimEntries together with RemoveEmptyEntries drops items that are empty after
            // trimming. For example, "enemy, ,mob " gives ["enemy", "mob"], and "" gives an empty
            // array.
            return value.Split(sep, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }
    }
}
