/*
 * Orders strings in natural order by splitting each into runs of digits and runs of non-digits and
 * comparing the runs in pairs from the left. Digit runs compare by value and other runs by
 * culture-sensitive text comparison, and the first unequal pair decides, so "img2" sorts before
 * "img10".
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SharpLabelImage.Helpers{
    public class AlphanumComparator : IComparer<string>
    {
        enum ChunkType {Alphanumeric, Numeric};

        /// <summary>
        /// True when ch continues the run begun by otherCh, meaning both are digits or both are
        /// not.
        /// </summary>
        bool InChunk(char ch, char otherCh)
        {
            ChunkType type = ChunkType.Alphanumeric;

            if (char.IsDigit(otherCh))
                type = ChunkType.Numeric;

            if ((type == ChunkType.Alphanumeric && char.IsDigit(ch)) ||
                (type == ChunkType.Numeric && !char.IsDigit(ch)))
                return false;

            return true;
        }

        /// <summary>
        /// A null on either side makes the two strings compare as equal.
        /// </summary>
        public int Compare(string s1, string s2){
            if (s1 == null) 
                return 0;

            if (s2 == null)
                return 0;

            var thisPos = 0;
            var thatPos = 0;

            while ((thisPos < s1.Length) || (thatPos < s2.Length))
            {
                // One string ran out while the other still has runs, so the shorter sorts first:
                // "img" comes before "img1".
                if (thisPos >= s1.Length) return -1;
                if (thatPos >= s2.Length) return 1;

                var thisChar = s1[thisPos];
                var thatChar = s2[thatPos];

                StringBuilder thisChunk = new StringBuilder();
                StringBuilder thatChunk = new StringBuilder();

                // The first character always opens a run; later characters join only while their
                // digit-ness matches that first character.
                while ((thisPos < s1.Length) && ((thisChunk.Length == 0) || InChunk(thisChar, thisChunk[0])))
                {
                    thisChunk.Append(thisChar);
                    thisPos++;

                    if (thisPos < s1.Length)
                        thisChar = s1[thisPos];
                }

                while ((thatPos < s2.Length) && ((thatChunk.Length == 0) || InChunk(thatChar, thatChunk[0])))
                {
                    thatChunk.Append(thatChar);
                    thatPos++;

                    if (thatPos < s2.Length)
                        thatChar = s2[thatPos];
                }

                int result = 0;

                // Digit runs compare by value, so "007" equals "7" and comparison moves on. Runs of
                // any length are compared as text: without leading zeros the longer run is the larger
                // number, and runs of one length compare digit by digit.
                if (char.IsDigit(thisChunk[0]) && char.IsDigit(thatChunk[0]))
                {
                    var thisNumericChunk = thisChunk.ToString().TrimStart('0');
                    var thatNumericChunk = thatChunk.ToString().TrimStart('0');
                    // For "0012" against "9", trimming gives "12" and "9", and lengths 2 and 1
                    // make order positive. An all-zero run trims to empty, so "00" equals "0".
                    var order = thisNumericChunk.Length != thatNumericChunk.Length
                        ? thisNumericChunk.Length - thatNumericChunk.Length
                        : string.CompareOrdinal(thisNumericChunk, thatNumericChunk);

                    if (order < 0)
                        result = -1;

                    if (order > 0)
                        result = 1;
                }
                else
                    result = thisChunk.ToString().CompareTo(thatChunk.ToString());

                // Equal runs move on to the next pair; if both strings end together, they are
                // equal.
                if (result != 0) return result;
            }
            
            return 0;
        }
    }
}
