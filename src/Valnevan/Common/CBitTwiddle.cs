using System.Linq;

namespace Melvovia
{
    public static class CBitTwiddle
    {
        /// <summary>
        /// Sets a bit to 1 in an integer variable
        /// </summary>
        /// <param name="x">Interger variable</param>
        /// <param name="bit">Position of the bit to set (0-based)</param>
        /// <returns>None (value is changed in x)</returns>
        static public void SetBit(ref int x, int bit)
        {
            x = x | (1 << bit);
        }

        /// <summary>
        /// Clears a bit setting it to 0
        /// </summary>
        /// <param name="x">Interger variable</param>
        /// <param name="bit">Position of the bit to clear (0-based)</param>
        /// <returns>None (value is changed in x)</returns>
        static public void ClearBit(ref int x, int bit)
        {
            x = x & ~(1 << bit);
        }

        /// <summary>
        /// Toggles a bit (switches it from 1->0 or 0->1
        /// </summary>
        /// <param name="x">Integer variable</param>
        /// <param name="bit">Position of the bit to toggle (0-based)</param>
        /// <returns></returns>
        static public void ToggleBit(ref int x, int bit)
        { x = x ^ (1 << bit); }

        /// <summary>
        /// Tests the value of a bit for 0 or 1
        /// </summary>
        /// <param name="x">Integer variable</param>
        /// <param name="bit">Position of the bit to test (0-based)</param>
        /// <returns></returns>
        static public bool CheckBit(int x, int bit)
        {
            if (((x >> bit) & 1) != 1)
                return false;
            return true;
        }

    }
}
