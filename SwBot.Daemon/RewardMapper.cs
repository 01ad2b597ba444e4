/*
 * Turns reward log entries into the page, reward, drop, rune and grind DTOs that the daemon's
 * reward endpoints return, and it keeps no state of its own. ToPage and ToOlderPage read from an
 * IRewardLog, sort by sequence number and pass each reward through ToDto. That call fans out to
 * the drop, rune, grind and stat mappers. ScreensOf builds a reward's screen-file list once per
 * reward, and each drop's Screen value is an index into that list. ScreenPath rebuilds the same
 * list, so an index read from a DTO selects the same file only while those files and drops stay
 * unchanged.
 */
namespace SwBot.Daemon;

using SwBot.Core.Actions;
using SwBot.Core.Rewards;
using SwBot.Core.Runes;
using SwBot.Core.Services;
using SwBot.Daemon.Contracts;
using SwBot.Model;
using SwBot.Model.Enums;

/// <summary><see cref="CRewardModel"/>/<see cref="CRewardDrop"/>/<see cref="Rune"/> -> contract DTOs for the
/// daemon's live reward read paths. Shaping only - every decision a consumer needs (station, place art,
/// category, item, screen-file index) is carried as an explicit field; the drop text is an English fallback.</summary>
internal static class RewardMapper
{
    /// <summary>The live log's numbered rewards after <paramref name="afterSeq"/>, oldest first, with the highest live sequence number.</summary>
    public static RewardPageDto ToPage(IRewardLog? rewards, long afterSeq, CRuneProfileSettings profiles)
    {
        // A missing log still yields a page stamped with the process epoch, with active sequence 0
        // and no rewards.
        if (rewards == null)
            return new RewardPageDto(ProcessEpoch.Value, 0, []);
        // Only rewards with a positive sequence number take part, so unnumbered entries neither
        // appear on the page nor raise the reported maximum.
        var all = Numbered(rewards);
        // The maximum is taken over every numbered reward, not just the page. With sequences 3, 5
        // and 9 and afterSeq 5, the page holds only 9 and the maximum is 9. With afterSeq 9 the
        // page is empty but the maximum is still 9, and an empty log reports 0.
        var activeSeq = all.Count == 0 ? 0 : all.Max(reward => reward.Seq);
        // The comparison is strict, so the reward numbered afterSeq itself is excluded, and the
        // sort makes the page ascending whatever order the log keeps.
        var page = all.Where(reward => reward.Seq > afterSeq).OrderBy(reward => reward.Seq).Select(reward => ToDto(reward, profiles)).ToList();
        // The epoch comes from the log here, while the null branch above uses the process epoch.
        return new RewardPageDto(rewards.Epoch, activeSeq, page);
    }

    /// <summary>One page of older rewards before <paramref name="beforeSeq"/>, oldest first; a non-zero day count is clamped to 1..31.</summary>
    public static RewardPageDto ToOlderPage(IRewardLog? rewards, long beforeSeq, int days, CRuneProfileSettings profiles)
    {
        if (rewards == null)
            return new RewardPageDto(ProcessEpoch.Value, 0, []);
        // A day count of 0 is passed through unchanged, and any other value is clamped. For
        // example, -5 becomes 1 and a value above ApiRoutes.RewardsMaxDays becomes that limit.
        var page = rewards.Older(beforeSeq, days == 0 ? 0 : Math.Clamp(days, 1, ApiRoutes.RewardsMaxDays)).OrderBy(reward => reward.Seq).Select(reward => ToDto(reward, profiles)).ToList();
        // Older pages always report active sequence 0; only ToPage reports the live maximum.
        return new RewardPageDto(rewards.Epoch, 0, page);
    }

    /// <summary>The logged runes of the last days; empty without a log.</summary>
    public static IReadOnlyList<Rune> RunesOf(IRewardLog? rewards, int days) => rewards != null ? rewards.Runes(days) : Array.Empty<Rune>();

    /// <summary>The logged artifacts of the last days - <see cref="RunesOf"/>'s twin; empty without a log.</summary>
    public static IReadOnlyList<CArtifact> ArtifactsOf(IRewardLog? rewards, int days) => rewards != null ? rewards.Artifacts(days) : Array.Empty<CArtifact>();

    /// <summary>The logged grind gems that carry a stat, in log order; empty without a log.</summary>
    public static IReadOnlyList<Grind> GrindsOf(IRewardLog? rewards, int days) => rewards != null ? rewards.Grinds(days).Where(grind => grind.Stat != null).ToList() : Array.Empty<Grind>();

    /// <summary>One reward by its sequence number; null without a log.</summary>
    public static CRewardModel? Find(IRewardLog? rewards, long seq) => rewards?.Find(seq);

    /// <summary>
    /// Filters on Seq &gt; 0 and copies the result, so callers can count and scan it repeatedly
    /// without re-querying Items.
    /// </summary>
    private static IReadOnlyList<CRewardModel> Numbered(IRewardLog rewards) => rewards.Items.Where(reward => reward.Seq > 0L).ToList();

    /// <summary>
    /// The screen list is computed once and shared by every drop. Each drop's Screen index
    /// therefore points into the same list whose Count ships as Screens.
    /// </summary>
    public static RewardDto ToDto(CRewardModel reward, CRuneProfileSettings profiles)
    {
        // Only battles carry a result. A non-battle reward ships RewardResult.None even when its
        // stored Result is set.
        var battle = IsBattle(reward);
        var (art, place) = PlaceOf(reward);
        var screens = ScreensOf(reward);
        return new RewardDto(
            Seq: reward.Seq,
            reward.DateTime,
            Result: battle ? ResultOf(reward.Result) : RewardResult.None,
            IsBattle: battle,
            art,
            Place: place,
            Stage: reward.Stage is null or Stage.None ? null : CurrentFarmMapper.EnglishName(reward.Stage.Value),
            Drops: reward.Drops.Select(drop => ToDto(drop, screens, profiles)).ToList(),
            Screens: screens.Count);
    }

    internal static DropDto ToDto(CRewardDrop drop, IReadOnlyList<string> screens, CRuneProfileSettings profiles)
    {
        var type = drop.Type;
        // The index is -1 when the drop has no path, and also when its path was dropped from the
        // list because the file no longer exists; both cases ship a null Screen.
        var screenIndex = string.IsNullOrEmpty(drop.ScreenPath) ? -1 : screens.ToList().IndexOf(drop.ScreenPath);
        // Negative counts ship as 0. Rune and grind details are attached only for drops of the
        // matching type, and an empty name filter ships as null, the same as a missing one.
        return new DropDto(
            Category: CategoryOf(type),
            Item: ItemOf(type),
            Text: TextOf(drop),
            Count: Math.Max(drop.Count, 0),
            Rune: IsRune(type) ? ToDto(drop.Rune, profiles) : null,
            Grind: type.IsGrind() ? ToDto(drop.Grind) : null,
            IsSold: drop.IsSold,
            Screen: screenIndex >= 0 ? screenIndex : null,
            KeptBy: drop.NameFilter is { Count: > 0 } ? drop.NameFilter.ToList() : null,
            SellPrice: drop.SellPrice,
            PowerUpCost: drop.PowerUpCost,
            BuyPrice: drop.BuyPrice);
    }

    /// <summary>The reward's distinct screen files (a multi-screen battle log carries several paths), existing-on-disk only.</summary>
    internal static IReadOnlyList<string> ScreensOf(CRewardModel reward) =>
        reward.Drops.Select(drop => drop.ScreenPath).Where(path => !string.IsNullOrEmpty(path) && File.Exists(path)).Distinct().ToList();

    /// <summary>One screen file for download by index; null = out of range.</summary>
    public static string? ScreenPath(CRewardModel reward, int index = 0)
    {
        // Rebuilds the list from the drops and the file system on every call, so a file deleted
        // since the DTO was built shifts later indices.
        var screens = ScreensOf(reward);
        // A negative index or one at or past the end of the list yields null rather than throwing.
        return index >= 0 && index < screens.Count ? screens[index] : null;
    }

    /// <summary>English fallback line for one drop; a failing format falls back to the type name.</summary>
    private static string TextOf(CRewardDrop drop)
    {
        try
        {
            // A rune drop without rune data is named by its type instead of being passed to the
            // formatter.
            if (IsRune(drop.Type) && drop.Rune == null)
                return CurrentFarmMapper.EnglishName(drop.Type);
            // Trimmed so padding produced by the formatter does not reach the DTO.
            return SRewardText.Format(drop).Trim();
        }
        catch (Exception ex) when (ex is NullReferenceException or ArgumentOutOfRangeException)
        {
            // Only these two exception types fall back to the type name; any other exception
            // propagates to the caller.
            return drop.Type.ToString();
        }
    }

    /// <summary>
    /// A null type compares unequal, so untyped drops are never runes.
    /// </summary>
    private static bool IsRune(RewardType? type) => type == RewardType.Rune;

    internal static bool IsBattle(CRewardModel reward)
    {
        // An untagged reward and the listed place kinds are never battles, whatever result they
        // store.
        switch (reward.TypeOfFarm)
        {
            case null:
            case TypeOfFarm.Emblem:
            case TypeOfFarm.Navigation:
            case TypeOfFarm.Craft:
            case TypeOfFarm.Guild:
            case TypeOfFarm.Summon:
            case TypeOfFarm.Mail:
            case TypeOfFarm.Mission:
                return false;
        }

        // A mail drop means a mail collection, not a battle, regardless of the tag.
        if (reward.Drops.Any(drop => drop.Type == RewardType.EmailGet || drop.Type == RewardType.Email))
            return false;
        // Any other place counts only with one of these five results. For example, a Scenario
        // reward with Result Win and no mail drop is a battle, but the same reward with a null
        // Result is not.
        return reward.Result is BattleResult.Lose or BattleResult.Win or BattleResult.Breakage or BattleResult.Escape or BattleResult.Raid;
    }

    /// <summary>
    /// Breakage is reported as a defeat, and a null or unlisted result becomes None.
    /// </summary>
    private static RewardResult ResultOf(BattleResult? result) => result switch
    {
        BattleResult.Win => RewardResult.Victory,
        BattleResult.Lose or BattleResult.Breakage => RewardResult.Defeat,
        BattleResult.Escape => RewardResult.Escape,
        BattleResult.Raid => RewardResult.Raid,
        _ => RewardResult.None,
    };

    /// <summary>
    /// Log-only and unlisted types map to None; every other listed type maps one-to-one to the item
    /// of the same name.
    /// </summary>
    internal static RewardItem ItemOf(RewardType? type) => type switch
    {
        RewardType.None or RewardType.Experience or RewardType.EmailGet or RewardType.Email or RewardType.GiftScreen or RewardType.ShopScreen or RewardType.ClearScreen => RewardItem.None,
        RewardType.Rune => RewardItem.Rune,
        RewardType.Grindstone => RewardItem.Grindstone,
        RewardType.EnchantedGem => RewardItem.EnchantedGem,
        RewardType.Artifact => RewardItem.Artifact,
        RewardType.Monster1Star => RewardItem.Monster1Star,
        RewardType.Monster2Star => RewardItem.Monster2Star,
        RewardType.Monster3Star => RewardItem.Monster3Star,
        RewardType.Monster4Star => RewardItem.Monster4Star,
        RewardType.Monster5Star => RewardItem.Monster5Star,
        RewardType.UnknownScroll => RewardItem.UnknownScroll,
        RewardType.MysticalScroll => RewardItem.MysticalScroll,
        RewardType.LightDarkScroll => RewardItem.LightDarkScroll,
        RewardType.LegendaryScroll => RewardItem.LegendaryScroll,
        RewardType.FireScroll => RewardItem.FireScroll,
        RewardType.WaterScroll => RewardItem.WaterScroll,
        RewardType.WindScroll => RewardItem.WindScroll,
        RewardType.TranscendenceScroll => RewardItem.TranscendenceScroll,
        RewardType.SummoningStone => RewardItem.SummoningStone,
        RewardType.MysticalScrollPiece => RewardItem.MysticalScrollPiece,
        RewardType.LightDarkScrollPiece => RewardItem.LightDarkScrollPiece,
        RewardType.LegendaryScrollPiece => RewardItem.LegendaryScrollPiece,
        RewardType.WaterPiece => RewardItem.WaterPiece,
        RewardType.FirePiece => RewardItem.FirePiece,
        RewardType.WindPiece => RewardItem.WindPiece,
        RewardType.LightDarkPiece => RewardItem.LightDarkPiece,
        RewardType.Monster6Star => RewardItem.Monster6Star,
        RewardType.GloryPoint => RewardItem.GloryPoint,
        RewardType.GuildPoint => RewardItem.GuildPoint,
        RewardType.Energy => RewardItem.Energy,
        RewardType.Mana => RewardItem.Mana,
        RewardType.Crystal => RewardItem.Crystal,
        RewardType.SocialPoint => RewardItem.SocialPoint,
        RewardType.HardWood => RewardItem.HardWood,
        RewardType.ToughLeather => RewardItem.ToughLeather,
        RewardType.SolidRock => RewardItem.SolidRock,
        RewardType.ThickIronOre => RewardItem.ThickIronOre,
        RewardType.ShiningMithril => RewardItem.ShiningMithril,
        RewardType.ThinCloth => RewardItem.ThinCloth,
        RewardType.RunePiece => RewardItem.RunePiece,
        RewardType.MagicDust => RewardItem.MagicDust,
        RewardType.SymbolOfHarmony => RewardItem.SymbolOfHarmony,
        RewardType.SymbolOfTranscendance => RewardItem.SymbolOfTranscendance,
        RewardType.SymbolOfChaos => RewardItem.SymbolOfChaos,
        RewardType.ConversionStone => RewardItem.ConversionStone,
        RewardType.FrozenWaterCrystal => RewardItem.FrozenWaterCrystal,
        RewardType.FlamingFireCrystal => RewardItem.FlamingFireCrystal,
        RewardType.WhirlingWindCrystal => RewardItem.WhirlingWindCrystal,
        RewardType.ShinyMagicCrystal => RewardItem.ShinyMagicCrystal,
        RewardType.PureMagicCrystal => RewardItem.PureMagicCrystal,
        RewardType.LightDarkCrystal => RewardItem.LightDarkCrystal,
        RewardType.MagicEssenceLow => RewardItem.MagicEssenceLow,
        RewardType.MagicEssenceMid => RewardItem.MagicEssenceMid,
        RewardType.MagicEssenceHigh => RewardItem.MagicEssenceHigh,
        RewardType.FireEssenceLow => RewardItem.FireEssenceLow,
        RewardType.FireEssenceMid => RewardItem.FireEssenceMid,
        RewardType.FireEssenceHigh => RewardItem.FireEssenceHigh,
        RewardType.WaterEssenceLow => RewardItem.WaterEssenceLow,
        RewardType.WaterEssenceMid => RewardItem.WaterEssenceMid,
        RewardType.WaterEssenceHigh => RewardItem.WaterEssenceHigh,
        RewardType.WindEssenceLow => RewardItem.WindEssenceLow,
        RewardType.WindEssenceMid => RewardItem.WindEssenceMid,
        RewardType.WindEssenceHigh => RewardItem.WindEssenceHigh,
        RewardType.LightEssenceLow => RewardItem.LightEssenceLow,
        RewardType.LightEssenceMid => RewardItem.LightEssenceMid,
        RewardType.LightEssenceHigh => RewardItem.LightEssenceHigh,
        RewardType.DarkEssenceLow => RewardItem.DarkEssenceLow,
        RewardType.DarkEssenceMid => RewardItem.DarkEssenceMid,
        RewardType.DarkEssenceHigh => RewardItem.DarkEssenceHigh,
        RewardType.MaterialMonster1Star => RewardItem.MaterialMonster1Star,
        RewardType.MaterialMonster2Star => RewardItem.MaterialMonster2Star,
        RewardType.MaterialMonster3Star => RewardItem.MaterialMonster3Star,
        RewardType.MaterialMonster4Star => RewardItem.MaterialMonster4Star,
        RewardType.MaterialMonster5Star => RewardItem.MaterialMonster5Star,
        RewardType.MaterialMonster6Star => RewardItem.MaterialMonster6Star,
        RewardType.WaterAngelmon => RewardItem.WaterAngelmon,
        RewardType.FireAngelmon => RewardItem.FireAngelmon,
        RewardType.WindAngelmon => RewardItem.WindAngelmon,
        RewardType.LightAngelmon => RewardItem.LightAngelmon,
        RewardType.DarkAngelmon => RewardItem.DarkAngelmon,
        RewardType.KingAngelmon => RewardItem.KingAngelmon,
        RewardType.Devilmon => RewardItem.Devilmon,
        RewardType.EventMonster => RewardItem.EventMonster,
        RewardType.EventMonster6 => RewardItem.EventMonster6,
        RewardType.EventMonster7 => RewardItem.EventMonster7,
        RewardType.EventMonster1 => RewardItem.EventMonster1,
        RewardType.EventMonster2 => RewardItem.EventMonster2,
        RewardType.EventMonster3 => RewardItem.EventMonster3,
        RewardType.EventMonster4 => RewardItem.EventMonster4,
        RewardType.EventMonster5 => RewardItem.EventMonster5,
        _ => RewardItem.None,
    };

    /// <summary><see cref="RewardCategory"/> for every typed drop; <c>None</c> for untyped and log-only drops.</summary>
    internal static RewardCategory CategoryOf(RewardType? type)
    {
        // Null and log-only types return None directly, and all other types are categorised
        // through their item.
        if (type is null or RewardType.None or RewardType.EmailGet or RewardType.Email or RewardType.GiftScreen or RewardType.ShopScreen or RewardType.ClearScreen)
            return RewardCategory.None;
        return CategoryOfItem(ItemOf(type));
    }

    /// <summary>
    /// Explicit cases are tried first. The range cases rely on the declaration order of RewardItem,
    /// so moving or inserting a member inside HardWood..LightDarkCrystal,
    /// MagicEssenceLow..DarkEssenceHigh or MaterialMonster1Star..EventMonster5 changes its category
    /// without any compile error.
    /// </summary>
    internal static RewardCategory CategoryOfItem(RewardItem item) => item switch
    {
        RewardItem.Energy or RewardItem.Mana or RewardItem.Crystal or RewardItem.SocialPoint => RewardCategory.Currency,
        RewardItem.Rune or RewardItem.Grindstone or RewardItem.EnchantedGem or RewardItem.Artifact => RewardCategory.Equipment,
        RewardItem.UnknownScroll or RewardItem.MysticalScroll or RewardItem.LightDarkScroll or RewardItem.LegendaryScroll or RewardItem.FireScroll or RewardItem.WaterScroll or RewardItem.WindScroll or RewardItem.TranscendenceScroll or RewardItem.SummoningStone or RewardItem.MysticalScrollPiece or RewardItem.LightDarkScrollPiece or RewardItem.LegendaryScrollPiece => RewardCategory.Summoning,
        RewardItem.Monster1Star or RewardItem.Monster2Star or RewardItem.Monster3Star or RewardItem.Monster4Star or RewardItem.Monster5Star or RewardItem.WaterPiece or RewardItem.FirePiece or RewardItem.WindPiece or RewardItem.LightDarkPiece or RewardItem.Monster6Star => RewardCategory.Monster,
        RewardItem.GloryPoint or RewardItem.GuildPoint => RewardCategory.Other,
        >= RewardItem.HardWood and <= RewardItem.LightDarkCrystal => RewardCategory.Material,
        >= RewardItem.MagicEssenceLow and <= RewardItem.DarkEssenceHigh => RewardCategory.Essence,
        >= RewardItem.MaterialMonster1Star and <= RewardItem.EventMonster5 => RewardCategory.Monster,
        _ => RewardCategory.Other,
    };

    /// <summary>The reward's place art and English name; a scenario reward with a known scenario is named and drawn after that scenario.</summary>
    internal static (FarmArt Art, string? English) PlaceOf(CRewardModel reward)
    {
        // An untagged reward has default art and no name.
        if (reward.TypeOfFarm == null)
            return (default, null);
        // A Scenario reward whose scenario is unknown falls back to the generic place name and
        // art.
        var byScenario = reward.TypeOfFarm == TypeOfFarm.Scenario && reward.Scenario != null;
        var english = byScenario ? CurrentFarmMapper.EnglishName(reward.Scenario!.Value) : CurrentFarmMapper.EnglishName(reward.TypeOfFarm.Value);
        var art = byScenario ? CurrentFarmMapper.ArtOf(EActionType.Scenario, reward.Scenario!.Value) : ArtOf(reward.TypeOfFarm.Value);
        return (art, english);
    }

    /// <summary>
    /// ImmortalTower and Emblem are matched explicitly. Other places resolve through their action
    /// kind, and a place without a kind gets default art.
    /// </summary>
    private static FarmArt ArtOf(TypeOfFarm place) => place switch
    {
        TypeOfFarm.ImmortalTower => FarmArt.ImmortalTower,
        TypeOfFarm.Emblem => FarmArt.Emblem,
        _ when ActionSettings.KindOf(place) is { } kind => CurrentFarmMapper.ArtOf(kind, place),
        _ => default,
    };

    internal static RuneDto? ToDto(Rune? rune, CRuneProfileSettings profiles)
    {
        // A no-main rune has nothing renderable.
        if (rune?.Main == null)
            return null;
        // A missing or empty off-stat ships as a null Innate.
        var innate = ToDto(rune.OffStat);
        // Null sub-stats count as none. Stats that map to null, because they are empty or of the
        // None type, are dropped, so Subs can be shorter than the stored list.
        var subs = (rune.AddStats ?? []).Select(ToDto).OfType<RuneStatDto>().ToList();
        // Stored -1 grades are recomputed from the stats.
        var grade = rune.Grade == Grade.None ? rune.GradeByStats() : rune.Grade;
        // Main is non-null here, but if its type is None it maps to null and ships as "?"
        // with value 0.
        return new RuneDto(
            Set: rune.RuneType.ToString(),
            Slot: rune.Slot,
            Stars: rune.Stars,
            Level: rune.Level,
            Main: ToDto(rune.Main) ?? new RuneStatDto("?", 0, false),
            Innate: innate,
            Subs: subs,
            Efficiency: Efficiency(() => CEfficiencyCalculator.Calculate(rune)),
            MaxEfficiency: Efficiency(() => CEfficiencyCalculator.CalculateMaximum(rune)),
            Grade: RuneFilterMapper.GradeOf(grade),
            ProfilePoints: ProfilePoints(rune, profiles));
    }

    /// <summary>The matching filter profile's points and the maximum-roll profile's points via <see cref="SRuneProfileScore"/>.
    /// Null when no profile matches, when a score is not finite (so no NaN ships), or on a null reference.</summary>
    private static RuneProfilePointsDto? ProfilePoints(Rune rune, CRuneProfileSettings profiles)
    {
        try
        {
            // Scores the rune against all profiles. The result names a profile, which is then
            // looked up by name; if several profiles share a name, the first one is used.
            var score = SRuneProfileScore.Calculate(rune, profiles.Profiles);
            var profile = profiles.Profiles.FirstOrDefault(item => item.Name == score.Profile);
            // A missing profile or a non-finite score discards the whole object, even when the
            // maximum-roll score would be valid.
            if (profile == null || !double.IsFinite(score.Points))
                return null;
            // The maximum-roll score is computed independently and may name a different profile
            // than the current score.
            var max = SRuneProfileScore.CalculateMaximum(rune, profiles.Profiles);
            var maxProfile = profiles.Profiles.FirstOrDefault(item => item.Name == max.Profile);
            if (maxProfile == null || !double.IsFinite(max.Points))
                return null;
            // Every score value is rounded to one decimal, so 12.34 ships as 12.3, while
            // MinimumPercent is passed through unrounded.
            return new RuneProfilePointsDto(
                Profile: score.Profile,
                Points: Math.Round(score.Points, 1),
                IdealPoints: Math.Round(SRuneProfileScore.IdealPoints(profile), 1),
                Percent: Math.Round(score.Percent, 1),
                MinimumPercent: profiles.MinimumPercent,
                MaxProfile: max.Profile,
                MaxPoints: Math.Round(max.Points, 1),
                MaxIdealPoints: Math.Round(SRuneProfileScore.IdealPoints(maxProfile), 1),
                MaxPercent: Math.Round(max.Percent, 1));
        }
        catch (NullReferenceException)
        {
            return null;
        }
    }

    /// <summary>
    /// The calculation arrives as a delegate, so a NullReferenceException thrown inside it is
    /// caught here. A value of 87.26 ships as 87.3, and NaN or infinity ships as null.
    /// </summary>
    private static double? Efficiency(Func<double> calculate)
    {
        try
        {
            var value = calculate();
            return double.IsFinite(value) ? Math.Round(value, 1) : null;
        }
        catch (NullReferenceException)
        {
            return null;
        }
    }

    private static GrindGemDto? ToDto(Grind? grind)
    {
        // A drop without grind data gets no grind DTO.
        if (grind == null)
            return null;
        // Only these five grades map; any other grade ships as a null grade. The stat may also be
        // null when the gem's stat is empty.
        GrindGrade? grade = grind.Grade switch
        {
            Grade.Common => GrindGrade.Common,
            Grade.Rare => GrindGrade.Rare,
            Grade.Hero => GrindGrade.Hero,
            Grade.Legend => GrindGrade.Legend,
            Grade.Ancient => GrindGrade.Ancient,
            _ => null,
        };
        return new GrindGemDto(grind.Type.ToString(), ToDto(grind.Stat), grade);
    }

    /// <summary>One stat as a label and percent flag: nothing or an empty stat → null,
    /// flat stats → <c>Percent = false</c>, unknown stats → their enum name.</summary>
    private static RuneStatDto? ToDto(Stat? stat)
    {
        // A None stat type is treated as no stat.
        if (stat == null || stat.StatType == StatType.None)
            return null;
        // Flat and percent variants share a label and are told apart by the flag. Speed has only a
        // flat form, and unlisted stat types ship their enum name with percent false.
        var (name, percent) = stat.StatType switch
        {
            StatType.HpFlat => ("HP", false),
            StatType.HpPercent => ("HP", true),
            StatType.AttackFlat => ("ATK", false),
            StatType.AttackPercent => ("ATK", true),
            StatType.DefenseFlat => ("DEF", false),
            StatType.DefensePercent => ("DEF", true),
            StatType.SpeedFlat => ("SPD", false),
            StatType.CriticalRate => ("CRI Rate", true),
            StatType.CriticalDamage => ("CRI Dmg", true),
            StatType.Resistance => ("Res", true),
            StatType.Accuracy => ("Acc", true),
            _ => (stat.StatType.ToString(), false),
        };
        // The stat value is passed through unrounded, unlike the efficiency and profile scores.
        return new RuneStatDto(name, stat.Value, percent);
    }
}
