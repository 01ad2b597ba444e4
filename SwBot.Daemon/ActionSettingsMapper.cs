using System.Text.Json;
using System.Text.Json.Nodes;
using SwBot.Core.Actions;
using SwBot.Model.Enums;

namespace SwBot.Daemon;

/// Shows a farm action's own picture in the farming list.
///
/// A farm action keeps the place it farms as the NAME of a <see cref="TypeOfFarm"/>
/// or a <see cref="Scenario"/>, never the number: the numbers an UPDATE rearranges
/// are in several checked-in actions, so they could not be remapped when it adds one.
internal static class ActionSettingsMapper
{
    /// The settings document with the place the farm farms shown as the picture
    /// in the farming list.
    public static string WithPictures(string document)
    {
        // Anything but a settings document is sent back as it is.
        JsonNode? root;
        try { root = JsonNode.Parse(document); }
        catch (JsonException) { return document; }

        var kind = root?["kind"]?.GetValue<string>();
        // The kind decides which enum the place names belong to, so a missing or unknown kind
        // leaves the document as it came.
        if (kind == null || !Enum.TryParse<EActionType>(kind, out var actionType)) return document;
        if (root?["options"]?["location"] is not JsonArray locations) return document;

        foreach (var node in locations)
        {
            if (node is not JsonObject place) continue;
            var name = place["value"]?.GetValue<string>();
            if (name == null) continue;

            // A name that this kind's enum does not know keeps its entry unchanged, with no art
            // added.
            var farmPlace = PlaceOf(actionType, name);
            if (farmPlace == null) continue;
            // Replaces any art the entry already had.
            place["art"] = CurrentFarmMapper.ArtOf(actionType, farmPlace).ToString();
        }
        return root.ToJsonString();
    }

    /// <summary>
    /// Only Encyclopedia names a Scenario; every other kind names a TypeOfFarm.
    /// </summary>
    private static Enum? PlaceOf(EActionType kind, string name) =>
        kind == EActionType.Encyclopedia
            ? Enum.TryParse<Scenario>(name, out var scenario) ? scenario : null
            : Enum.TryParse<TypeOfFarm>(name, out var typeOfFarm)
                ? typeOfFarm
                : null;
}
