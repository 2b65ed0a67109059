/*
 * Holds a multiple-choice question's option texts and a number identifying the correct option,
 * both set by its constructor.
 */
using System.Collections.Generic;

namespace Shared.Model
{
    public class TrickyData
    {
        public int CorrectNum;
        public List<string> OptionTexts = new List<string>();
        public TrickyData(int CorrectNum, List<string> OptionTexts)
        {
            this.CorrectNum = CorrectNum;
            this.OptionTexts = OptionTexts;
        }
    }
}
