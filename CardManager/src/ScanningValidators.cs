/*
 * Checks whether a scanned string is a valid Codabar body, adding the start/stop character A when
 * the input has no delimiters. It first checks the ends against the two delimiter sets, then
 * checks that each character between them is a Codabar data character.
 */
using System;
using System.Linq;
namespace CardManager
{
    public static class ScanningValidators
    {
        public static bool ValidateCodaBar(string contents)
        {
            //      Validates the codaBar characters.
            //      If the codaBar has no delimiters, it applies A
            //      as the start and end characters and checks
            //      for a valid barcode.

            if (string.IsNullOrEmpty(contents)) return false;

            var goodStart = new[] { 'A', 'B', 'C', 'D' };
            var goodEnd = new[] { 'T', 'N', '*', 'E' };
            var wideChars = new[] { '/', ':', '+', '.' };

            var defaultDelimiter = goodStart[0];

            // A single character cannot carry both delimiters, so it is always wrapped: "7"
            // becomes "A7A" and passes, while "A" becomes "AAA" and fails because the middle A is
            // not a data character.
            if (contents.Length < 2)
            {
                contents = defaultDelimiter + contents + defaultDelimiter;
            }
            else
            {
                var charStart = char.ToUpper(contents[0]);
                var charEnd = char.ToUpper(contents[contents.Length - 1]);

                var isStart = goodStart.Contains(charStart);
                var isEnd = goodStart.Contains(charEnd);

                var isStart2 = goodEnd.Contains(charStart);
                var isEnd2 = goodEnd.Contains(charEnd);

                // Both ends must come from the same delimiter set, though not the same character,
                // and the comparison ignores case. "A123B" and "t45N" pass; "A123" and "A123T"
                // fail.
                if (isStart)
                {
                    if (!isEnd)
                    {
                        return false;
                    }
                }
                else if (isStart2)
                {
                    if (!isEnd2)
                    {
                        return false;
                    }
                }
                else
                {
                    // With no start delimiter, a delimiter at the end alone is rejected, as in
                    // "123T". Otherwise the body is wrapped in A, so "12345" is checked as
                    // "A12345A".
                    if (isEnd || isEnd2)
                    {
                        return false;
                    }
                    contents = defaultDelimiter + contents + defaultDelimiter;
                }
            }

            var checksum = 20; // = sum of start/end character weights

            // Only the characters between the delimiters are examined. Anything other than a
            // digit, '-', '$', '/', ':', '+' or '.' makes the code invalid.
            for (var i=1; i <  contents.Length-1; i++)
            {
                if (char.IsDigit(contents[i]) || contents[i] == '-' || contents[i] == '$') checksum += 9;
                else if (wideChars.Contains(contents[i])) checksum += 10;
                else return false;       
            }
            return true;
        }
    }
}
