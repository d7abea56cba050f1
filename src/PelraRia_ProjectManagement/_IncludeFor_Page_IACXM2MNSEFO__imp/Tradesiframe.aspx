<%@ Page Language="C#" AutoEventWireup="true" CodeFile="Tradesiframe.aspx.cs" Inherits="management_Tradesiframe" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>BSE-FO Trades Import</title>
    <script type="text/javascript" src="../../js/common.js"></script>
    <script type="text/javascript">
        function section(id, on) { document.getElementById(id).style.display = on ? '' : 'none'; height(); }
        // The unidentified-client and unknown-terminal sections stay hidden until the summary calls for them.
        function hide() { section('trCust', false); section('trTerminal', false); }
        function show() { section('trTerminal', true); }
        function showtr_Cust() { section('trCust', true); }
        // The summary's link: goes down to the details of the import (missing contracts, clients, terminals).
        function OnLinkButtonClick() { document.getElementById('divDetails').scrollIntoView(); }
    </script>
</head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h3>BSE-FO Trades Import</h3>
        File Type:
        <asp:DropDownList ID="ddlFileList" runat="server">
            <asp:ListItem Value="1" Text="CSV" />
            <asp:ListItem Value="2" Text="FOW" />
            <asp:ListItem Value="3" Text="Download" />
            <asp:ListItem Value="4" Text="ODIN" />
            <asp:ListItem Value="5" Text="ODIN CSV" />
            <asp:ListItem Value="6" Text="CSV 2" />
            <asp:ListItem Value="7" Text="Symphony" />
            <asp:ListItem Value="8" Text="Emkay" />
        </asp:DropDownList>
        Trade File: <asp:FileUpload ID="OFDSelectFile" runat="server" />
        <asp:Button ID="BtnSave" runat="server" Text="Import" OnClick="BtnSave_Click" />
        <br /><asp:Label ID="importstatus" runat="server" ForeColor="Red" EnableViewState="false" />
        <div id="divStatus" runat="server" EnableViewState="false"></div>
        <div id="divDetails">
            <table>
                <tr id="trYesNo" runat="server">
                    <td><asp:Label ID="lblYesNo" runat="server" /></td>
                    <td><asp:Button ID="btnYes" runat="server" Text="Yes" OnClick="btnYes_Click" />
                        <asp:Button ID="btnNo" runat="server" Text="No" OnClick="btnNo_Click" /></td>
                </tr>
            </table>
            <div id="trCust">
                <div id="divCust" runat="server"></div>
                Assign to client:
                <asp:TextBox ID="txtClient" runat="server" autocomplete="off" onkeyup="CallList(this,'ContactName',event)" />
                <asp:TextBox ID="txtClient_hidden" runat="server" style="display:none" />
                <asp:Button ID="btnCust" runat="server" Text="Assign Client" OnClick="btnCust_Click" />
                <asp:Button ID="btnRemove" runat="server" Text="Remove Unidentified Trades" OnClick="btnRemove_Click" />
            </div>
            <div id="trTerminal">
                <div id="divterminalID" runat="server"></div>
                <asp:Button ID="btnTerminalYes" runat="server" Text="Yes" OnClick="btnTerminalYes_Click" />
                <asp:Button ID="btnTerminalNo" runat="server" Text="No" OnClick="btnTerminalNo_Click" />
            </div>
        </div>
        <asp:HiddenField ID="hdnDate" runat="server" />
        <asp:HiddenField ID="hdnTerminalID" runat="server" />
    </form>
</body>
</html>
