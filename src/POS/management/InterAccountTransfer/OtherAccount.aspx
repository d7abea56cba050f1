<%@ Page Language="C#" AutoEventWireup="true" CodeFile="OtherAccount.aspx.cs" Inherits="management_InterAccountTransfer_OtherAccount" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Inter Account Transfer</title>
    <script type="text/javascript" src="../../../js/common.js"></script>
    <script type="text/javascript">
        function el(id) { return document.getElementById(id); }
        // A fresh opening: forget the balances shown before and discard lines left from an earlier visit.
        function Page_Load() {
            sessionStorage.removeItem('balF'); sessionStorage.removeItem('balT');
            if (DetailsGrid.GetVisibleRowsOnPage() > 0) DetailsGrid.PerformCallback('DiscardOnRefresh');
        }
        // Every load: the balances shown, Save/Discard only with lines, Add hidden before the lock date.
        function Page_Load1() {
            ShowBalance('balF'); ShowBalance('balT');
            var lines = DetailsGrid.GetVisibleRowsOnPage() > 0;
            el('btnSave').disabled = el('btnDiscard').disabled = !lines;
            el('btnAdd').style.display = DetailsGrid.cpHideAddBtnOnLock == 'false' ? 'none' : '';
        }
        function Narration_Off() { el('trNarration').style.display = 'none'; }
        // "amount~Blue|Red" from a balance panel, kept while the page posts back.
        function ShowBalance(id, v) {
            if (v != null) sessionStorage.setItem(id, v);
            v = sessionStorage.getItem(id);
            var p = (v && v != 'undefined') ? v.split('~') : ['', ''];
            el(id).innerHTML = p[0]; el(id).style.color = p[1];
        }
        function AcBalance(panel, main, sub) {
            var m = el(main).value.split('~')[0];
            if (m) window[panel].PerformCallback('AcBalance~' + m + '~' + el(sub).value.split('~')[0]);
        }
        function MainChosen(which) {
            el('txtSub' + which + 'Account').value = el('txtSub' + which + 'Account_hidden').value = '';
            SubChosen(which);
        }
        function SubChosen(which) {
            AcBalance(which == '' ? 'CbpAcBalance' : 'CbpAcBalanceT', 'txtMain' + which + 'Account_hidden', 'txtSub' + which + 'Account_hidden');
        }
        function MainCode(which) { return el('txtMain' + which + 'Account_hidden').value.split('~')[1] || ''; }
        function Add() {
            if (!el('txtMainAccount_hidden').value || !el('txtMainTAccount_hidden').value) { el('lblMessage').innerHTML = 'Choose both accounts'; return; }
            if (!(parseFloat(el('txtTAmount').value) > 0)) { el('lblMessage').innerHTML = 'Enter the amount'; return; }
            el('hdn_Brch_NonBrch').value = 'NB';
            DetailsGrid.PerformCallback('Add~' + el('ddlBranch').value);
        }
        function GridEndCallback(s) {
            var m = '';
            if (s.cpEntryNotAllow && s.cpEntryNotAllow != 'undefined' && s.cpEntryNotAllow != 'Empty') m = s.cpEntryNotAllow;
            if (s.cpSaveSuccessOrFail == 'Success') m = 'Voucher saved successfully';
            else if (s.cpSaveSuccessOrFail == 'Problem') m = 'Problem in saving the voucher';
            if (s.cpSuccessDiscard == 'SuccessDiscard') m = 'Lines discarded';
            el('lblMessage').innerHTML = m;
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:SqlDataSource ID="dsBranch" runat="server" ConnectionString="<%$ ConnectionStrings:crmConnectionString %>"
            SelectCommand="select branch_id, branch_description from tbl_master_branch order by branch_description" />
        <table>
            <tr><td>Date</td><td><dxe:ASPxDateEdit ID="tDate" runat="server" ClientInstanceName="tDate" /></td>
                <td>Branch</td><td><asp:DropDownList ID="ddlBranch" runat="server" DataSourceID="dsBranch" DataValueField="branch_id" DataTextField="branch_description" /></td>
                <td>Bill No</td><td><asp:TextBox ID="txtBillNo" runat="server" /></td></tr>
            <tr><td>From Account</td>
                <td><asp:TextBox ID="txtMainAccount" runat="server" onkeyup="CallList(this,'MainAccount',event,'',function(){MainChosen('')})" /></td>
                <td>Sub Account</td>
                <td><asp:TextBox ID="txtSubAccount" runat="server" onkeyup="CallList(this,'SubAccount',event,MainCode(''),function(){SubChosen('')})" /></td>
                <td>Balance</td>
                <td><dxcp:ASPxCallbackPanel ID="CbpAcBalance" runat="server" ClientInstanceName="CbpAcBalance" OnCallback="CbpAcBalance_Callback"
                    ClientSideEvents-EndCallback="function(s,e){ShowBalance('balF',s.cpAcBalance)}"><span id="balF"></span></dxcp:ASPxCallbackPanel></td></tr>
            <tr><td>To Account</td>
                <td><asp:TextBox ID="txtMainTAccount" runat="server" onkeyup="CallList(this,'MainAccount',event,'',function(){MainChosen('T')})" /></td>
                <td>Sub Account</td>
                <td><asp:TextBox ID="txtSubTAccount" runat="server" onkeyup="CallList(this,'SubAccount',event,MainCode('T'),function(){SubChosen('T')})" /></td>
                <td>Balance</td>
                <td><dxcp:ASPxCallbackPanel ID="CbpAcBalanceT" runat="server" ClientInstanceName="CbpAcBalanceT" OnCallback="CbpAcBalanceT_Callback"
                    ClientSideEvents-EndCallback="function(s,e){ShowBalance('balT',s.cpAcBalanceT)}"><span id="balT"></span></dxcp:ASPxCallbackPanel></td></tr>
            <tr><td>Amount</td><td><asp:TextBox ID="txtTAmount" runat="server" /></td>
                <td colspan="4"><input type="button" id="btnAdd" value="Add" onclick="Add()" /></td></tr>
            <tr id="trNarration"><td>Narration</td><td colspan="5"><asp:TextBox ID="txtNarration" runat="server" TextMode="MultiLine" /></td></tr>
        </table>
        <span id="lblMessage"></span>
        <dxwgv:ASPxGridView ID="DetailsGrid" runat="server" ClientInstanceName="DetailsGrid" KeyFieldName="CashReportID"
            OnCustomCallback="DetailsGrid_CustomCallback" OnRowDeleting="DetailsGrid_RowDeleting" OnCommandButtonInitialize="DetailsGrid_CommandButtonInitialize"
            ClientSideEvents-EndCallback="function(s,e){GridEndCallback(s)}">
            <Columns>
                <dxwgv:GridViewDataTextColumn FieldName="SourceMainAccount" Caption="From Account" VisibleIndex="0" />
                <dxwgv:GridViewDataTextColumn FieldName="SourceSubAccount" Caption="From Sub Account" VisibleIndex="1" />
                <dxwgv:GridViewDataTextColumn FieldName="TargetMainAccount" Caption="To Account" VisibleIndex="2" />
                <dxwgv:GridViewDataTextColumn FieldName="TargetSubAccount" Caption="To Sub Account" VisibleIndex="3" />
                <dxwgv:GridViewDataTextColumn FieldName="Debit" Caption="Debit" VisibleIndex="4" />
                <dxwgv:GridViewDataTextColumn FieldName="Credit" Caption="Credit" VisibleIndex="5" />
                <dxwgv:GridViewDataTextColumn FieldName="BillNo" Caption="Bill No" VisibleIndex="6" />
                <dxwgv:GridViewCommandColumn VisibleIndex="7"><DeleteButton Visible="True" Text="Delete" /></dxwgv:GridViewCommandColumn>
            </Columns>
        </dxwgv:ASPxGridView>
        <input type="button" id="btnSave" value="Save" onclick="window.DetailsGrid.PerformCallback('Save')" />
        <input type="button" id="btnDiscard" value="Discard" onclick="window.DetailsGrid.PerformCallback('Discard')" />
        Export <dxe:ASPxComboBox ID="cmbExport" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cmbExport_SelectedIndexChanged"
            ClientSideEvents-SelectedIndexChanged="function(s,e){setTimeout(function(){s.SetSelectedIndex(0)},0)}">
            <Items><dxe:ListEditItem Text="XLS" Value="1" /><dxe:ListEditItem Text="CSV" Value="2" /></Items>
        </dxe:ASPxComboBox>
        <dxwgv:ASPxGridViewExporter ID="exporter" runat="server" GridViewID="DetailsGrid" FileName="InterAccountTransfer" />
        <asp:HiddenField ID="txtMainAccount_hidden" runat="server" /><asp:HiddenField ID="txtSubAccount_hidden" runat="server" />
        <asp:HiddenField ID="txtMainTAccount_hidden" runat="server" /><asp:HiddenField ID="txtSubTAccount_hidden" runat="server" />
        <asp:HiddenField ID="txtBankAccounts_hidden" runat="server" /><asp:HiddenField ID="hdn_Mode" runat="server" />
        <asp:HiddenField ID="hdn_CurrentSegment" runat="server" /><asp:HiddenField ID="hdn_SegID_SegmentName" runat="server" />
        <asp:HiddenField ID="hdnSegmentid" runat="server" /><asp:HiddenField ID="hdnCompanyid" runat="server" />
        <asp:HiddenField ID="hdnDefaultBranch" runat="server" /><asp:HiddenField ID="hdnType" runat="server" />
        <asp:HiddenField ID="hdnAccountType" runat="server" /><asp:HiddenField ID="hdn_Brch_NonBrch" runat="server" />
        <asp:HiddenField ID="hdn_SubLedgerType" runat="server" /><asp:HiddenField ID="hdn_MainAcc_Type" runat="server" />
        <asp:HiddenField ID="hdn_SubAccountIDE" runat="server" /><asp:HiddenField ID="hdn_PayeeIDOnUpdate" runat="server" />
        <asp:HiddenField ID="hdn_Brch_NonBrchE" runat="server" />
    </form>
</body>
</html>
