namespace Melvovia
{
    // What a prediction is asked for, or what a CResults holds (CResults.initialised / stored).
    // UNDEFINED must stay the default (0): the CResults copy constructor relies on it.
    public enum EPredType
    {
        UNDEFINED = 0,
        PRED_HLW,
        PRED_HW,
        PRED_LW,
        PRED_INT,
        PRED_STAT,
        PRED_UNDEF
    }

    // CResults.FMTdatum: heights above the primary (1) or the secondary (2) datum
    public enum EFormatDatum
    {
        FMT_DATUM_PRIMARY = 1,
        FMT_DATUM_SECONDARY = 2
    }

    // CResults.FMTunits: 1 = metres, 2 = feet
    public enum EFormatUnits
    {
        FMT_UNITS_FEET = 2
    }
}
