/*
 * Reverses the byte order of an array in place and returns that same array.
 */
namespace EVVETIA.GEN.Tools
{
    public class EndianConverter
    {
        #region Public Methods

        public static byte[] ReverseBytes(byte[] inArray)
        {
            byte temp;
            int highCtr = inArray.Length - 1;
            // Swaps from both ends toward the middle: {1,2,3} becomes {3,2,1}, and the middle byte
            // stays put.
            for (int ctr = 0; ctr < inArray.Length / 2; ctr++)
            {
                temp = inArray[ctr];
                inArray[ctr] = inArray[highCtr];
                inArray[highCtr] = temp;
                highCtr -= 1;
            }
            return inArray;
        }

        #endregion
    }
}
