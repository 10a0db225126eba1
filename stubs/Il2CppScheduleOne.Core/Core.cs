// Stand-in for the game's Il2CppScheduleOne.Core assembly: only the types the bridges look up,
// keeping what they are given. The game itself is a host these machines lack.
namespace Il2CppScheduleOne.Core.Items.Framework
{
    public class BaseItemDefinition
    {
        public string Name { get; }
        public string Description { get; }
    }
}

namespace Il2CppScheduleOne.Core.Localization
{
    public enum LocalizationMode
    {
        NonLocalized,
        Localized
    }

    public class LocalizableString
    {
        public string NonLocalizedString { get; private set; }
        public LocalizationMode Mode { get; private set; } = LocalizationMode.Localized;

        // Answers the string as given while non-localized; the stand-in has no localized table.
        public string Value => Mode == LocalizationMode.NonLocalized ? NonLocalizedString : null;

        public void SetNonLocalizedString(string text) => NonLocalizedString = text;

        public void SetMode(LocalizationMode mode) => Mode = mode;
    }
}
