/*
 * Declares an empty model class with only a parameterless constructor.
 */
using WebModels;

namespace Shared.Pages.ForMe.AutoParser
{
    public class AutoParserModel
    {
        public AutoParserModel()
        {

        }
    }
}
