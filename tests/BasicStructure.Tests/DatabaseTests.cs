using LuggageBox.BasicStructure.Entities.Enums;
using LuggageBox.BasicStructure.Interfaces;

namespace BasicStructure.Tests;

public class DatabaseTests
{
    [Fact]
    public async Task ValidateDb_CreatesTheSeededDeviceSettings()
    {
        using var terminal = new Terminal();

        var settings = (await terminal.Get<IAdvancedSettingsService>().GetAll()).ToList();

        Assert.Equal(18, settings.Count);
        Assert.Equal(Enum.GetValues<TypeAdvancedSetting>().OrderBy(t => t), settings.Select(s => s.Type).OrderBy(t => t));
    }
}
