using System.Collections.Generic;


namespace Timeliner
{
public class SortByStringComparer : IComparer<string>
{
    public int Compare( string x, string y )
    {
        return CompareAlphaNumericStrings( x, y );
    }

    /// <summary>
    /// Natural sort: runs of digits compare by value, other runs by ordinal string compare, so "A2"
    /// sorts before "A10". A null on either side counts as equal.
    /// </summary>
    public static int CompareAlphaNumericStrings( string s1, string s2 )
    {
        if(s1 == null || s2 == null)
            return 0;

        int len1 = s1.Length;
        int len2 = s2.Length;
        int marker1 = 0;
        int marker2 = 0;

        // Walk through two the strings with two markers.
        while(marker1 < len1 && marker2 < len2)
        {
            char ch1 = s1[marker1];
            char ch2 = s2[marker2];

            // Some buffers we can build up characters in for each chunk.
            char[] space1 = new char[len1];
            int loc1 = 0;
            char[] space2 = new char[len2];
            int loc2 = 0;

            // Walk through all following characters that are digits or
            // characters in BOTH strings starting at the appropriate marker.
            // Collect char arrays.
            do
            {
                space1[loc1++] = ch1;
                marker1++;

                if(marker1 >= len1)
                    break;

                ch1 = s1[marker1];
            } while(char.IsDigit( ch1 ) == char.IsDigit( space1[0] ));

            do
            {
                space2[loc2++] = ch2;
                marker2++;

                if(marker2 >= len2)
                    break;

                ch2 = s2[marker2];
            } while(char.IsDigit( ch2 ) == char.IsDigit( space2[0] ));

            // If we have collected numbers, compare them numerically.
            // Otherwise, if we have strings, compare them alphabetically.
            string str1 = new string( space1 );
            string str2 = new string( space2 );

            int result;

            // Digit runs compare as numbers only when both chunks start with a digit; a digit run
            // against text falls back to string comparison.
            if(char.IsDigit( space1[0] ) && char.IsDigit( space2[0] ))
            {
                // max chars length of long: 9,223,372,036,854,775,807 (inclusive)
                // hence check for string length longer than 18
                if(str1.Length > 18)
                    str1 = str1.Substring( 0, 18 );
                if(str2.Length > 18)
                    str2 = str2.Substring( 0, 18 );

                long thisNumericChunk = long.Parse( str1 );
                long thatNumericChunk = long.Parse( str2 );
                result = thisNumericChunk.CompareTo( thatNumericChunk );
            }
            else
            {
                result = str1.CompareTo( str2 );
            }

            if(result != 0)
                return result;  // the chunks are not the same.
        }

        // With all chunks equal, the shorter string sorts first, so "A1" comes before "A1b".
        return len1 - len2; // pick the longest one if one is missing a number at end
    }
}
}
