namespace Melvovia
{
    // Which extra buttons MainWindow has put in its button area
    public enum EExtraButtons
    {
        UNDEFINED = 0,
        NTSLF_PORT,
        KINGSLYNN_CURVEFIT,
        CLEAR_NOTIFICATIONS
    }
}
