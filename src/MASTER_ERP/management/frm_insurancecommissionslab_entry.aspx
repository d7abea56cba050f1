<%@ Page Language="C#" AutoEventWireup="true" CodeFile="frm_insurancecommissionslab_entry.aspx.cs" Inherits="management_frm_insurancecommissionslab_entry" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Insurance Commission Slab</title>
    <script type="text/javascript" src="../../js/common.js"></script>
    <script type="text/javascript">
        function $id(i) { return document.getElementById(i); }
        function lock(ids) { for (var k = 0; k < ids.length; k++) $id(ids[k]).readOnly = true; }
        function makeupper() { $id('txtslabcode').value = $id('txtslabcode').value.toUpperCase(); }
        // A rate or a fixed amount, not both: typing one clears and locks the other.
        function disablefixedamt1() { var f = $id('txtfixedamt'); f.value = ''; f.readOnly = $id('txtrate').value != ''; }
        function disableminrate() { var r = $id('txtrate'); r.value = ''; r.readOnly = $id('txtfixedamt').value != ''; }
        // A new slab set starts at the amount 0.01 and the term 1: the minimums are not typed.
        function Page_Load() { lock(['txtmin', 'txtmint']); $id('txtslabcode').focus(); }
        // Editing a range: only its maximum amount, rate, fixed amount and ORC change.
        function Edit() { lock(['txtslabcode', 'txtmin', 'txtmint', 'txtmaxt', 'txtNote']); $id('ddltype').disabled = true; $id('txtmax').focus(); }
        // Leaves the edit: back to the list that opened it, else to a new slab set.
        function EditClose() {
            if (window.opener) { window.opener.location.reload(); window.close(); }
            else location.href = location.pathname + '?id=ADD';
        }
        // result: '1' stored, '2' stored by an edit, '3' refused (overlaps a range of the set); addper: 'S' the next amount
        // range follows, 'P' the next term range follows, '' the set is complete.
        function MessageAlert(result, type, addper) {
            if (result == '3') { alert('This range overlaps a range of slab ' + $id('txtslabcode').value + ' (type ' + type + '): not stored'); location.href = location.href; return; }
            var msg = result == '2' ? 'Slab updated.' : 'Slab range stored.';
            if (addper == 'S') alert(msg + ' Enter the next amount range, from ' + $id('txtmin').value + '.');
            else if (addper == 'P') alert(msg + ' Enter the amount ranges of the next term range, from ' + $id('txtmint').value + ' years.');
            else { alert(msg + ' The slab set is complete.'); EditClose(); }
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <h3>Insurance Commission Slab</h3>
        <table>
            <tr><td>Slab Code</td><td><asp:TextBox ID="txtslabcode" runat="server" MaxLength="20" /></td></tr>
            <tr><td>Type</td><td><dxe:ASPxComboBox ID="ddltype" runat="server">
                <Items><dxe:ListEditItem Text="Both" Value="B" /><dxe:ListEditItem Text="First Year" Value="F" /><dxe:ListEditItem Text="Renewal" Value="R" /></Items>
            </dxe:ASPxComboBox></td></tr>
            <tr><td>Premium Amount</td><td>from <asp:TextBox ID="txtmin" runat="server" /> to <asp:TextBox ID="txtmax" runat="server" /></td></tr>
            <tr><td>Premium Paying Term (years)</td><td>from <asp:TextBox ID="txtmint" runat="server" /> to <asp:TextBox ID="txtmaxt" runat="server" /></td></tr>
            <tr><td>Rate (%)</td><td><asp:TextBox ID="txtrate" runat="server" /></td></tr>
            <tr><td>Fixed Amount</td><td><asp:TextBox ID="txtfixedamt" runat="server" /></td></tr>
            <tr><td>ORC</td><td><asp:TextBox ID="txtORC" runat="server" /></td></tr>
            <tr><td>Note</td><td><asp:TextBox ID="txtNote" runat="server" TextMode="MultiLine" /></td></tr>
        </table>
        <asp:HiddenField ID="LastInsert" runat="server" />
        <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
    </form>
</body>
</html>
