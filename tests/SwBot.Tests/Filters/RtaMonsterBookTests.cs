/*
 * Tests RtaMonsterMatcher on PNG tiles drawn here, and tests CRtaMonsterBook. The book keeps, for
 * each profile and each mode, the latest snapshot of pick tiles with stable ids, a priority list
 * and leaders taken from that priority list. The book test checks which updates are refused, that
 * the leaders follow the priority list, and that ids survive a new snapshot and a new book
 * instance.
 */
using OpenCvSharp;
using SwBot.Core.Actions.Farm;
using SwBot.Core.Actions.Models;
using SwBot.Core.Paths;

namespace SwBot.Tests.Filters;

[Collection("AppPaths")]
public class RtaMonsterBookTests
{
    /// <summary>A tile of the pick grid: a shape on a dark ground, shifted by a few pixels of noise.</summary>
    private static byte[] Tile(int shape, int noise = 0)
    {
        // Shape 0 is a filled circle and shape 1 is a filled rectangle. Any other number is drawn
        // as the text "W" plus that number, so each index from 2 up draws a different tile.
        using var mat = new Mat(96, 96, MatType.CV_8UC3, new Scalar(30, 30, 30));
        if (shape == 0) Cv2.Circle(mat, new Point(48, 48), 30, new Scalar(0, 200, 255), -1);
        else if (shape == 1) Cv2.Rectangle(mat, new Rect(15, 25, 66, 46), new Scalar(255, 120, 0), -1);
        else Cv2.PutText(mat, "W" + shape, new Point(10, 70), HersheyFonts.HersheySimplex, 1.6, new Scalar(200, 255, 200), 4);
        // Noise adds a short grey diagonal line in the top-left corner, a small change that the
        // matcher must tolerate.
        if (noise > 0) Cv2.Line(mat, new Point(0, noise), new Point(noise, 0), new Scalar(60, 60, 60), 1);
        return mat.ImEncode(".png");
    }

    [Fact]
    public void Matcher_tells_the_same_monster_from_another()
    {
        Assert.True(RtaMonsterMatcher.IsSameMonster(Tile(0), Tile(0, noise: 5)));
        Assert.False(RtaMonsterMatcher.IsSameMonster(Tile(0), Tile(1)));
        // Bytes that are not an image give false rather than an exception.
        Assert.False(RtaMonsterMatcher.IsSameMonster(Tile(0), [1, 2, 3]));
    }

    [Fact]
    public void Picks_and_leaders_follow_the_snapshot_and_ids_stay_across_runs()
    {
        // A new settings folder means the book starts with nothing saved for this profile.
        AppPaths.SettingsFolder = Path.Combine(Path.GetTempPath(), "swbot-tests-" + Guid.NewGuid().ToString("N"));
        var profile = Guid.NewGuid();
        var book = new CRtaMonsterBook(profile);
        Assert.Empty(book.Read(ERtaMode.RankingBattle).Snapshot);

        book.Snapshot(ERtaMode.RankingBattle, [Tile(0), Tile(1), .. Enumerable.Range(2, 10).Select(i => Tile(i))], new DateTime(2026, 1, 2, 3, 4, 5));
        var ids = book.Read(ERtaMode.RankingBattle).Snapshot.Select(tile => tile.Id).ToList();
        // The twelve tiles get twelve different ids.
        Assert.Equal(12, ids.Distinct().Count());

        // The book refuses an unknown id, a repeated id, eleven ids, and a mode that has no
        // snapshot. It accepts a new order of three known ids.
        Assert.False(book.SetPriority(ERtaMode.RankingBattle, ["nope"]));
        Assert.False(book.SetPriority(ERtaMode.RankingBattle, [ids[0], ids[0]]));
        Assert.False(book.SetPriority(ERtaMode.RankingBattle, ids.Take(11).ToList()));
        Assert.False(book.SetPriority(ERtaMode.SpecialLeague, [ids[0]]));
        Assert.True(book.SetPriority(ERtaMode.RankingBattle, [ids[1], ids[0], ids[2]]));

        // ids[3] is not in the priority list, so it cannot be a leader.
        Assert.False(book.SetLeaders(ERtaMode.RankingBattle, [ids[3]]));
        Assert.False(book.SetLeaders(ERtaMode.RankingBattle, [ids[0], ids[0]]));
        Assert.True(book.SetLeaders(ERtaMode.RankingBattle, [ids[0], ids[1]]));
        // A leader no longer picked first is dropped with it.
        Assert.True(book.SetPriority(ERtaMode.RankingBattle, [ids[1], ids[2]]));
        Assert.Equal([ids[1]], book.Read(ERtaMode.RankingBattle).Leaders.Select(tile => tile.Id));

        // The next run sees the rectangle again and a new monster; what is picked stays, read back from the profile.
        book.Snapshot(ERtaMode.RankingBattle, [Tile(20), Tile(1, noise: 4)], new DateTime(2026, 1, 3));
        // A new book for the same profile reads its state from the saved files.
        var page = new CRtaMonsterBook(profile).Read(ERtaMode.RankingBattle);
        Assert.Equal(ids[1], page.Snapshot[1].Id);
        Assert.DoesNotContain(page.Snapshot[0].Id, ids);
        // The priority list survives even though ids[2] is not in the new snapshot.
        Assert.Equal([ids[1], ids[2]], page.Priority.Select(tile => tile.Id));
        Assert.Equal(new DateTime(2026, 1, 3), page.TakenAtUtc);
        // An id that is still in the saved priority list is accepted even though the latest
        // snapshot lacks it.
        Assert.True(new CRtaMonsterBook(profile).SetPriority(ERtaMode.RankingBattle, [ids[2]]));
    }
}
