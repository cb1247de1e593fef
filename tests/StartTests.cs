/*
 * Boots a hosted run to the main menu and checks that case 0, the office card and the loaded
 * bundle's icon are there. It then opens the office card and checks the room it enters.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void BootsToTheMainMenuAndOpensTheOfficeRoom()
    {
        string output = new HostRun().Run("wait 5", "screen", "look ArcherIcon", "tap ArchersOfficeCard/OpenButton", "wait 8", "screen");
        string menu = HostRun.Screen(output, 0), room = HostRun.Screen(output, 1);
        Assert.Contains("state MainMenu", menu);
        Assert.Contains("case 0", menu);
        Assert.Contains("text ArchersOfficeCard/CardTitle: ARCHER'S OFFICE", menu);
        Assert.DoesNotContain("LoadingOutput", menu);
        Assert.Contains("look ep0_rooms/ArcherIcon: at", menu);   // the loaded bundle's content stays
        // The bundle's assets must not be destroyed during start-up or opening the room.
        Assert.DoesNotContain("Destroying assets", output);
        Assert.Contains("state Room", room);
        Assert.Contains("room archer_nexus", room);
        Assert.Contains("thing Lamp", room);
    }
}
