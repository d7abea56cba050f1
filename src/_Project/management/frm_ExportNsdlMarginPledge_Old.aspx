<%@ Page Language="C#" AutoEventWireup="true" CodeFile="frm_ExportNsdlMarginPledge_Old.aspx.cs" Inherits="management_frm_ExportNsdlMarginPledge_Old" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Margin Pledge Export</title>
    <script type="text/javascript" src="../../js/common.js"></script>
    <script type="text/javascript">
        function $id(i) { return document.getElementById(i); }
        function ShowTrTd(o) { (typeof o == 'string' ? $id(o) : o).style.display = ''; }
        function HideTrTd(o) { (typeof o == 'string' ? $id(o) : o).style.display = 'none'; }
        function PageLoad() { HideTrTd('trNextBatch'); $id('txtAccName').focus(); }
        // A chosen account: "account id~DP id~client id~CM BP id" is in txtAccName_hidden; none chosen (or the name typed over): "No Record Found".
        function AccountChosen(id) {
            var p = id.split('~');
            $id('hidAccId').value = p[0];
            $id('hidType').value = p[1].indexOf('IN') == 0 ? 'NSDL' : 'CDSL';
        }
        function SetBatch() { $id('hidNewBatchNum').value = $id('txtNextBatch').value; $id('hidBatchToGenerate').value = $id('txtNextBatch').value; }
        function Download() { $id('btnDownload').click(); }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h3>Margin Pledge Export</h3>
        <table>
            <tr><td>Account</td><td><asp:TextBox ID="txtAccName" runat="server" autocomplete="off" oninput="$id('txtAccName_hidden').value = 'No Record Found';" onkeyup="CallList(this, 'MarginDpAccount', event, '', AccountChosen)" />
                <asp:TextBox ID="txtAccName_hidden" runat="server" Text="No Record Found" style="display:none" /></td></tr>
            <tr><td>Transaction Date</td><td><dxe:ASPxDateEdit ID="txtDate" runat="server" EditFormatString="dd-MM-yyyy" /></td></tr>
            <tr><td>Execution Date</td><td><dxe:ASPxDateEdit ID="txtExecDate" runat="server" EditFormatString="dd-MM-yyyy" /></td></tr>
            <tr><td>Transaction</td><td><asp:DropDownList ID="ddlTrans" runat="server">
                <asp:ListItem Value="1" Text="POA NSDL" /><asp:ListItem Value="2" Text="POA NSDL E-DPM" /><asp:ListItem Value="3" Text="POA CDSL" />
                <asp:ListItem Value="4" Text="Margin Re-Pledge NSDL" /><asp:ListItem Value="5" Text="Margin Release NSDL" /><asp:ListItem Value="6" Text="Margin Release NSCCL" />
            </asp:DropDownList></td></tr>
            <tr><td>EDIS Slip No</td><td><asp:TextBox ID="txtEDIS" runat="server" /></td></tr>
            <tr><td>DPM Version</td><td><asp:DropDownList ID="ddlVersion" runat="server"><asp:ListItem Text="DPM(Old)" /><asp:ListItem Text="E-DPM" /></asp:DropDownList></td></tr>
            <tr><td>File</td><td><asp:DropDownList ID="ddlselectfile" runat="server"><asp:ListItem Text="Plain" /><asp:ListItem Text="With {} lines" /></asp:DropDownList></td></tr>
            <tr id="trNextBatch"><td>Next Batch No</td><td><asp:TextBox ID="txtNextBatch" runat="server" /></td></tr>
        </table>
        <asp:HiddenField ID="hdn_OperatorID" runat="server" />
        <asp:HiddenField ID="hidNewBatchNum" runat="server" />
        <asp:HiddenField ID="hidBatchToGenerate" runat="server" />
        <asp:HiddenField ID="hidType" runat="server" />
        <asp:HiddenField ID="hidAccId" runat="server" />
        <asp:Button ID="Button1" runat="server" Text="Show Batch Summary" OnClick="Button1_Click" />
        <asp:Button ID="btnExport" runat="server" Text="Export" OnClientClick="SetBatch();" OnClick="btnExport_Click" />
        <asp:Button ID="btnDownload" runat="server" Text="Download" style="display:none" OnClick="btnDownload_Click" />
        <asp:Label ID="lblMessage" runat="server" ForeColor="Red" />
        <asp:GridView ID="gridSummary" runat="server" AutoGenerateColumns="false" OnRowCommand="gridSummary_RowCommand">
            <Columns>
                <asp:CommandField ShowSelectButton="true" SelectText="Print" />
                <asp:BoundField DataField="batch" HeaderText="Batch No" NullDisplayText=" " />
                <asp:BoundField DataField="slip" HeaderText="Slip No" />
                <asp:BoundField DataField="settlement" HeaderText="Settlement" />
                <asp:BoundField DataField="type" HeaderText="Type" />
                <asp:BoundField DataField="boid" HeaderText="Client BO Id" />
                <asp:BoundField DataField="isin" HeaderText="ISIN" />
                <asp:BoundField DataField="quantity" HeaderText="Quantity" />
            </Columns>
        </asp:GridView>
    </form>
</body>
</html>
