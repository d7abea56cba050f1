using System;
using System.Data;
using System.Globalization;

// Date and number formats the pages show, and the XML form of a table handed to procedures.
public class Converter
{
    // A date as the pages print it: day first.
    public string ArrangeDate(string date)
    {
        return DateTime.Parse(date).ToString("dd-MM-yyyy", CultureInfo.InvariantCulture);
    }

    // Day, month name, year and time, as SQL Server's style 113 ("01 Dec 2026 00:00:00").
    public string ArrangeDate1(string date)
    {
        return DateTime.Parse(date).ToString("dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture);
    }

    // Day, month name and year ("01 Dec 2026").
    public string ArrangeDate2(string date)
    {
        return DateTime.Parse(date).ToString("dd MMM yyyy", CultureInfo.InvariantCulture);
    }

    // The edit format of the date boxes: "Date", or a date and time for anything else.
    public string GetDateFormat(string kind)
    {
        return kind == "Date" ? "dd-MM-yyyy" : "dd-MM-yyyy HH:mm";
    }

    // A date in the layout given by `format`, whose "mm" is the month ("mm/dd/yyyy" gives 12/01/2026).
    public string DateConverterFromMMtoDD(string date, string format)
    {
        return DateTime.Parse(date).ToString(format.Replace("mm", "MM"), CultureInfo.InvariantCulture);
    }

    // <NewDataSet><Table><Column>value</Column>...</Table>...</NewDataSet>
    public string ConvertDataTableToXML(DataTable table)
    {
        DataSet ds = new DataSet();
        DataTable copy = table.Copy();
        copy.TableName = "Table";
        ds.Tables.Add(copy);
        return ds.GetXml();
    }

    public string GetAutoGenerateNo()
    {
        return Guid.NewGuid().ToString("N").ToUpper();
    }

    public string getFormattedvalue(decimal value)
    {
        return value.ToString("#,##0.00", CultureInfo.InvariantCulture);
    }

    // Two decimals, or four when the value has more than two.
    public string getFormattedvaluecheckorginaldecimaltwoorfour(decimal value)
    {
        return value.ToString(decimal.Round(value, 2) == value ? "#,##0.00" : "#,##0.0000", CultureInfo.InvariantCulture);
    }
}
