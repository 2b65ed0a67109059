/*
 * Builds a gendered audio name: "a" with Male gives "a_M.mp3", any other value "a_F.mp3"; names
 * already holding either suffix return unchanged.
 */
namespace Shared.Helpers;
    public static class AudioFileHelper
{
    public static string GetGenderedFileName(string fileName, int genderInt)
    {
        if (fileName.Contains("_M.mp3") || fileName.Contains("_F.mp3")) return fileName;
        else
        {
            var gender = genderInt == (int)Gender.Male ? "M" : "F";
            return fileName + "_" + gender + ".mp3";
        }
    }
}
