/*
 * Builds a phone number as "(123) 456-7890" one digit at a time, inserting the brackets, space and
 * hyphen itself and moving the caret past them.
 */
using UnityEngine;

namespace TMPro
{
    [System.Serializable]
    public class TMP_PhoneNumberValidator : TMP_InputValidator
    {
        //Custom text input validation function
        public override char Validate(ref string text, ref int pos, char ch)
        {
            Debug.Log("Trying to validate...");
            // Codes 48 to 57 are the ASCII digits; rejected characters return char 0 and leave the
            // text unchanged.
            if (ch < 48 || ch > 57)
                return (char)0;

            int length = text.Length;

            // Only the case equal to the current length appends; pos ends at the value set by the
            // highest case reached, which matches the new text length.
            for (int i = 0; i < length + 1; i++)
            {
                switch (i)
                {
                    // Empty text: the digit is written after an opening bracket, for example "(1".
                    case 0:

                        if (i == length)
                            text = "(" + ch;

                        pos = 2;
                        break;

                    case 1:

                        if (i == length)
                            text += ch;

                        pos = 2;
                        break;

                    case 2:

                        if (i == length)
                            text += ch;

                        pos = 3;
                        break;

                    case 3:

                        // The third digit closes the area code, turning "(12" into "(123) ".
                        if (i == length)
                            text += ch + ") ";

                        pos = 6;
                        break;

                    case 4:

                        // Cases 4, 5 and 9 cover text cut short mid-separator, adding the missing
                        // characters before the digit.
                        if (i == length)
                            text += ") " + ch;

                        pos = 7;
                        break;

                    case 5:

                        if (i == length)
                            text += " " + ch;

                        pos = 7;
                        break;

                    case 6:

                        if (i == length)
                            text += ch;

                        pos = 7;
                        break;

                    case 7:

                        if (i == length)
                            text += ch;

                        pos = 8;
                        break;

                    case 8:

                        // The sixth digit is followed by the hyphen, turning "(123) 45" into
                        // "(123) 456-".
                        if (i == length)
                            text += ch + "-";

                        pos = 10;
                        break;

                    case 9:

                        if (i == length)
                            text += "-" + ch;

                        pos = 11;
                        break;

                    case 10:

                        if (i == length)
                            text += ch;

                        pos = 11;
                        break;

                    case 11:

                        if (i == length)
                            text += ch;

                        pos = 12;
                        break;

                    case 12:

                        if (i == length)
                            text += ch;

                        pos = 13;
                        break;

                    case 13:

                        // The last digit fills position 13, giving a 14-character number.
                        if (i == length)
                            text += ch;

                        pos = 14;
                        break;
                }
            }

            // Once the text reaches 14 characters no case appends, yet the digit is still
            // returned.
            return ch;
        }
    }
}
