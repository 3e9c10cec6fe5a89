using UnityEngine;
using Xunit;

public class MainMenuTests
{
    [Fact]
    public void MainMenuSetsTheCursorOpensPlayAndQuits()
    {
        Host host = Play.Start();
        Assert.Equal("default cursor", Cursor.Current.name);
        host.Run("click Play");
        Assert.NotNull(Play.Find("Play Local"));
        host.Run("click Quit");
        Assert.True(Engine.QuitRequested);
    }
}
