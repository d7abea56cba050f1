namespace ExportCSV.Classes
{
    // The trade import page creates one and uses no member of it.
    public class ClsSQLCSV
    {
    }
}
