/*
 * Each test plays solo games in a fresh folder: one game saves forms and training, and a later
 * game loads that save. The tests check the exact JSON stored under both the solo key and the
 * players key, the restore messages and the restored stats. They also check that a different
 * survivor, invalid form entries, an unrelated key, a negative training value, an entry without
 * forms, or text that is not JSON restores nothing.
 */
using Xunit;

public class SoloTests
{
    /// <summary>
    /// The comparison is by exact string, so key order (alphabetical, with training last at the top
    /// level) and the lack of whitespace both matter.
    /// </summary>
    private const string Snapshot = "{\"body\":\"CommandoBody\",\"forms\":[{\"available\":true,\"experience\":40,\"level\":2,\"name\":\"SSJ1\",\"used\":true},"
        + "{\"available\":true,\"experience\":5,\"level\":1,\"name\":\"Kaioken\",\"used\":true}],\"training\":3}";
    private readonly ExampleProcess game = new ExampleProcess();

    /// <summary>
    /// "SSJ1=2:40" gives form SSJ1 at level 2 with experience 40, and --training 3 sets the
    /// training value.
    /// </summary>
    private string PlayAndSave() => game.Play("CommandoBody --training 3 --save a.json SSJ1=2:40 Kaioken=1:5");

    [Fact]
    public void SaveHoldsFormsAndTrainingUnderBothKeys()
    {
        string output = PlayAndSave();
        Assert.Contains("Registered ProperSave support for DBZ runs.", output);
        Assert.Contains("Saved DBZ progress for 1 player(s).", output);
        Assert.Equal(Snapshot, (string)game.Save("a.json")[ExampleProcess.SoloKey]);
        // The players entry is rendered without formatting so that it can equal the solo key's
        // string character for character.
        Assert.Equal(Snapshot, game.Players("a.json")["steam:1:0"].ToString(Newtonsoft.Json.Formatting.None));
    }

    [Fact]
    public void LoadRestoresFormsTrainingAndKiRegenOnceLoadingEnds()
    {
        PlayAndSave();
        string output = game.Play("CommandoBody --load a.json");
        Assert.Contains("Restored 2 of 2 mastery entries.", output);
        Assert.Contains("Restored Training Weight progress 3.", output);
        Assert.Contains("form SSJ1 level 2 exp 40 next 300 used True available True", output);
        Assert.Contains("form Kaioken level 1 exp 5 next 200 used True available True", output);
        Assert.Contains("training 3 buff 7.5 ki-regen-bonus 0.5", output);
    }

    [Fact]
    public void AnotherSurvivorRestoresNothing()
    {
        PlayAndSave();
        string output = game.Play("HuntressBody --load a.json");
        Assert.Contains("The loaded survivor differs from the DBZ progress in the save.", output);
        Assert.DoesNotContain("form ", output);
        Assert.Contains("training 0 buff 0 ki-regen-bonus 0", output);
    }

    [Fact]
    public void FormsTheBankLacksOrWithBadValuesAreSkipped()
    {
        // Four forms: SSJ3 (which the test name says the bank lacks), SSJ2 at level 0, Kaioken
        // with experience -1, and a valid SSJ1. Only SSJ1 counts, hence "1 of 4"; because it has
        // no used or available fields, both print False.
        game.WriteSave("s.json", ExampleProcess.SoloKey, "{\"body\":\"CommandoBody\",\"training\":0,\"forms\":[{\"name\":\"SSJ3\",\"level\":2},"
            + "{\"name\":\"SSJ2\",\"level\":0},{\"name\":\"Kaioken\",\"level\":1,\"experience\":-1},{\"name\":\"SSJ1\",\"level\":1,\"experience\":3}]}");
        string output = game.Play("CommandoBody --load s.json");
        Assert.Contains("Restored 1 of 4 mastery entries.", output);
        Assert.Contains("form SSJ1 level 1 exp 3 next 200 used False available False", output);
        Assert.DoesNotContain("form SSJ2", output);
        Assert.DoesNotContain("form Kaioken", output);
    }

    /// <summary>
    /// Cases: an unrelated mod key, a negative training value, a players entry without forms, and
    /// solo text that is not JSON; each must leave training and buff at 0.
    /// </summary>
    [Theory]
    [InlineData("other.mod", "{}")]
    [InlineData(ExampleProcess.SoloKey, "{\"body\":\"CommandoBody\",\"training\":-1,\"forms\":[{\"name\":\"SSJ1\",\"level\":1}]}")]
    [InlineData(ExampleProcess.PlayersKey, "[{\"Key\":\"steam:1:0\",\"Value\":{\"body\":\"CommandoBody\",\"training\":1}}]")]
    [InlineData(ExampleProcess.SoloKey, "not json")]
    public void SaveWithoutValidProgressRestoresNothing(string key, string snapshots)
    {
        game.WriteSave("s.json", key, snapshots);
        string output = game.Play("CommandoBody --load s.json");
        Assert.DoesNotContain("Restored", output);
        Assert.Contains("training 0 buff 0 ki-regen-bonus 0", output);
    }
}
