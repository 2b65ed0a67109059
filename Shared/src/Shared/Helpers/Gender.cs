namespace Shared.Helpers;

// The voice gender, as stored in SETTINGS.VOICEGENDER
public enum Gender
{
    /// <summary>
    /// Stored as its number, so 0 and 1 must keep their meaning.
    /// </summary>
    Male = 0,
    Female = 1
}
