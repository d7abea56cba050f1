/*
 * Tests the trades import page end to end. Each test signs in to the BSE-FO segment, uploads a CSV
 * through Import, then checks the returned HTML and counts rows in trans_exchangetrades. Each
 * instance draws a random trade date and an eight-character id, and Where selects rows by that
 * date and segment 2. Codes built from id give an unknown client, an unknown terminal and a new
 * contract. Several tests keep posting buttons on the page Import returned, so each answer depends
 * on the same Web's earlier posts.
 */
using System.Text;
using Xunit;

public class TradesImportTests
{
    const string Page = "PelraRia_ProjectManagement/_IncludeFor_Page_IACXM2MNSEFO__imp/Tradesiframe.aspx";
    const string Header = "TradeNo,TradeDate,ClientCode,TerminalID,ScripCode,Symbol,InstrumentType,Expiry,StrikePrice,OptionType,BuySell,Quantity,Price\n";
    readonly string id = Guid.NewGuid().ToString("N")[..8].ToUpper();
    /// <summary>
    /// The date falls up to 25000 days after 2031-01-01.
    /// </summary>
    readonly DateTime day = new DateTime(2031, 1, 1).AddDays(Random.Shared.Next(25000));
    /// <summary>
    /// The file writes dates as dd-MM-yyyy, while Where compares yyyy-MM-dd, so 2031-01-05 is
    /// written "05-01-2031" but queried as '2031-01-05'.
    /// </summary>
    string D => day.ToString("dd-MM-yyyy");
    string Where => $"exchangetrades_tradedate='{day:yyyy-MM-dd}' and exchangetrades_segment=2";

    // A known client (seeded BF1001 on terminal T100), an unknown client code and an unknown terminal, on a new contract.
    string Lines => Header + $"1,{D},BF1001,T100,,SENSEX,FUTIDX,25-06-2026,,,B,10,100\n2,{D},U{id},T{id},9{id[..5]},S{id},OPTSTK,{D},250,CE,S,5,20\n";

    // Imports the file from the page open in `web` (else a new sign-in's).
    Web Import(string lines, Web web = null)
    {
        // A new browser must open the page first, so that Post has its form fields and action.
        if (web == null) { web = Web.SignIn("BSE-FO"); web.Get(Page); }
        // The posted file name carries id.
        web.Post(new() { ["ddlFileList"] = "4" }, "BtnSave", files: new() { ["OFDSelectFile"] = ($"bsefo{id}.csv", Encoding.ASCII.GetBytes(lines)) });
        return web;
    }

    /// <summary>
    /// The where text is pasted in raw, so callers extend Where with "and ..." clauses.
    /// </summary>
    static long Count(string where) => (long)Db.Scalar("select count(*) from trans_exchangetrades where " + where);

    [Fact]
    public void ImportShowsSummaryAndUnidentifiedClientsAndTerminals()
    {
        var web = Import(Lines.Replace($"U{id}", $"U&{id}").Replace($"T{id}", $"T&{id}")); // codes with an ampersand
        // The summary row holds 2 trades, buys 10×100 = 1,000.00, sells 5×20 = 100.00, and shows
        // 100.00 − 1,000.00 = −900.00.
        Assert.Contains("<td align=\"right\">2</td><td align=\"right\">1,000.00</td><td align=\"right\">100.00</td><td align=\"right\" nowrap>-900.00</td>", web.Html);
        Assert.Contains("Following Clients were not Identified.</td></tr><tr style=\"background-color: lavender ;text-align:left\"><td>U&amp;" + id + "</td>", web.Html);
        Assert.Contains("<td>T&amp;" + id + "</td>", web.Html);
        Assert.Contains("Some ProductIds Are Missing", web.Html);
        Assert.Equal(1L, Count(Where + " and exchangetrades_customerid='CLB0000001' and exchangetrades_branchid=1 and exchangetrades_productid is not null"));
        // The unknown client's trade is still stored under its UCC, with no customer or product.
        Assert.Equal(1L, Count(Where + $" and exchangetrades_customerucc='U&{id}' and exchangetrades_customerid is null and exchangetrades_productid is null"));
    }

    [Fact]
    public void LockedDateIsRefused()
    {
        // The lock row exists only while signing in, and the finally block deletes it even if
        // sign-in throws; the import later is still refused.
        Db.Exec($"insert into tbl_master_lock values ('COR0000001', 5, 'TRADE', '{day:yyyy-MM-dd}')");
        Web web;
        try { web = Web.SignIn("BSE-FO"); }
        finally { Db.Exec($"delete from tbl_master_lock where lck_type='TRADE' and lck_date='{day:yyyy-MM-dd}'"); }
        web.Get(Page);
        // The next day is not locked, so this file imports and shows a summary.
        Import(Lines.Replace(D, day.AddDays(1).ToString("dd-MM-yyyy")), web);
        Assert.Contains("Import Summary", web.Html);
        Import(Lines, web);
        Assert.Contains($"Trades of {D} are locked (lock date {D}): nothing was imported.", web.Html);
        Assert.DoesNotContain("Import Summary", web.Html); // the previous file's summary is not shown again
        // The next day's trades fall outside Where, so only the locked day must be empty.
        Assert.Equal(0L, Count(Where));
    }

    [Fact]
    public void FileWithoutAColumnIsRefusedOnceAndTheNextAnswerStandsAlone()
    {
        var web = Import(Lines.Replace("Symbol,", "Name,"));
        // Single requires the message to appear exactly once.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(web.Html, "The file has no SYMBOL column"));
        Assert.Contains("Error importing. Please try again", web.Html);
        Assert.Equal(0L, Count(Where));
        Import(Lines, web);
        Assert.DoesNotContain("Error importing", web.Html);
        Assert.Contains("Some ProductIds Are Missing", web.Html);
    }

    [Fact]
    public void AssignClientToUnidentifiedTrades()
    {
        // The contact's UCC, K{id}, differs from the file's U{id}, so the contact is chosen only
        // through txtClient.
        Db.Exec($"insert into tbl_master_contact (cnt_internalid, cnt_firstname, cnt_ucc, cnt_branchid, cnt_contacttype) values ('C{id}', 'T{id}', 'K{id}', 7, 'CL')");
        var web = Import(Lines);
        // txtClient carries the shown name and the hidden field the internal id; btnCust assigns
        // that contact.
        web.Post(new() { ["txtClient"] = "T" + id, ["txtClient_hidden"] = "C" + id }, "btnCust");
        Assert.Contains("Updated Successfully!", web.Html);
        Assert.Equal(1L, Count(Where + $" and exchangetrades_customerucc='U{id}' and exchangetrades_customerid='C{id}' and exchangetrades_branchid=7"));
    }

    [Fact]
    public void RemoveUnknownTerminalAndUnidentifiedClientTrades()
    {
        // A third trade pairs an unknown client with the known terminal T100. Dropping the
        // unknown-terminal trade leaves 2 rows, and removing the unidentified-client trades leaves
        // only BF1001's.
        var web = Import(Lines + $"3,{D},U{id},T100,,SENSEX,FUTIDX,25-06-2026,,,S,1,100\n");
        web.Post(new(), "btnTerminalYes");
        Assert.Equal(0L, Count(Where + $" and exchangetrades_terminalid='T{id}'"));
        Assert.Equal(2L, Count(Where));
        web.Post(new(), "btnRemove");
        Assert.Contains("Removed Successfully!", web.Html);
        Assert.Equal(0L, Count(Where + " and exchangetrades_customerid is null"));
        Assert.Equal(1L, Count(Where));
    }

    [Fact]
    public void ImportMissingContracts()
    {
        var web = Import(Lines);
        web.Post(new(), "btnYes");
        Assert.Contains("Data Updated Successfully", web.Html);
        web.Post(new(), "btnTerminalNo");
        Assert.DoesNotContain("Data Updated Successfully", web.Html); // the next answer does not repeat it
        Assert.Equal(0L, Count(Where + " and exchangetrades_productid is null"));
        // The new contract must match every file field: symbol, scrip code, instrument, strike,
        // option type, expiry and segment.
        Assert.Equal(1L, Count(Where + $" and exchangetrades_productid=(select products_id from master_products where products_shortname='S{id}'"
            + $" and products_tickercode='9{id[..5]}' and products_instrumenttype='OPTSTK' and products_strikeprice=250 and products_optiontype='CE'"
            + $" and products_expirydate='{day:yyyy-MM-dd}' and products_exchangesegmentid=2)"));
        // A FUTSTK row with an empty expiry makes contract creation fail.
        Import(Lines + $"3,{D},BF1001,T100,,E{id},FUTSTK,,,,B,1,10\n", web); // a trade without its expiry
        web.Post(new(), "btnYes");
        Assert.Contains("Error importing. Please try again", web.Html);
        Assert.DoesNotContain("Data Updated Successfully", web.Html);
    }

    [Fact]
    public void ReimportReplacesTradesAndIdentifiesOpenedClient()
    {
        var web = Import(Lines);
        // The client is opened after the first import, with the file's unknown UCC.
        Db.Exec($"insert into tbl_master_contact (cnt_internalid, cnt_firstname, cnt_ucc, cnt_branchid, cnt_contacttype) values ('R{id[..7]}', 'R', 'U{id}', 3, 'CL')");
        web.Get(Page);
        Import(Lines, web);
        Assert.DoesNotContain("Following Clients were not Identified", web.Html);
        // Two rows, not four, show that reimporting replaces that date's trades.
        Assert.Equal(2L, Count(Where));
        Assert.Equal(1L, Count(Where + $" and exchangetrades_customerid='R{id[..7]}' and exchangetrades_branchid=3"));
    }
}
