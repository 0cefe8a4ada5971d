namespace Melvovia
{
    // One shallow water correction entry (constant.dat, usercon.dat); the arrays are 1-based.
    // Suffix 1 = high water, 2 = low water; h = height (metres), t = time (minutes);
    // r and x = cosine and sine coefficients of harmonic k of the M2 phase angle.
    public struct TypeSWC
    {
        public float rh1, rh2, rt1, rt2, xh1, xh2, xt1, xt2;
        public int k;
    }
}
