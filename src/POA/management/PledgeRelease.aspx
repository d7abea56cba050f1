<%@ Page Language="C#" AutoEventWireup="true" CodeFile="PledgeRelease.cs" Inherits="management_PledgeRelease" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Pledge Release</title>
    <script type="text/javascript" src="../../js/common.js"></script>
    <script type="text/javascript">
        function $id(i) { return document.getElementById(i); }
        function show(i, on) { $id(i).style.display = on ? '' : 'none'; }
        // Search boxes shown for "Selected", the branch or the group rows by ddlGroup.
        function ShowHide() {
            show('trClient', $id('rdbClientSelected').checked);
            show('trScrip', $id('rdbScripSelected').checked);
            var grp = $id('ddlGroup').value == '1';
            show('trBranch', !grp); show('trBranchPick', !grp && $id('rdbranchSelected').checked);
            show('trGroup', grp); show('trGroupPick', grp && $id('rdddlgrouptypeSelected').checked);
        }
        function Page_Load() { ShowHide(); }
        function RecordDisplay() { show('divProcess', true); }
        function alertstatus(msg) { alert(msg); }
        function ChangeRowColor(id, count) {
            for (var i = 0; $id('row' + i); i++) $id('row' + i).style.backgroundColor = '';
            $id(id).style.backgroundColor = 'lavender';
        }
        function fn_Releaseqty(obj, balance, value, released) {
            if (value === '' || isNaN(value) || +value < 0 || +value > +balance) {
                alert('Release quantity must be between 0 and ' + balance + ' (released so far: ' + released + ')');
                obj.value = balance;
            }
        }
        // A chosen client, scrip, branch or group joins the kind's "id;name" list, sent to the page (CallServer).
        var picked = {};
        function Pick(kind) {
            return function (id, text) {
                picked[kind] = (picked[kind] ? picked[kind] + ',' : '') + id + ';' + text.replace(/[,;~]/g, ' ');
                $id('spn' + kind).textContent += text + '; ';
                CallServer(kind + '~' + picked[kind], kind);
            };
        }
        function Clear(kind, hidden) { picked[kind] = ''; $id('spn' + kind).textContent = ''; $id(hidden).value = ''; }
        function ReceiveServerData(rvalue, context) {
            var p = rvalue.split('~');
            $id({ Clients: 'HiddenField_Client', ScripsExchange: 'HiddenField_Scrip', Branch: 'HiddenField_Branch', Group: 'HiddenField_Group' }[p[0]]).value = p[1];
        }
        function GroupChanged() { ShowHide(); if ($id('ddlGroup').value == '1') $id('btnhide').click(); }
    </script>
</head>
<body onload="ShowHide()">
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h3>Pledge Release</h3>
        <table>
            <tr><td>Execution Date</td><td><dxe:ASPxDateEdit ID="DtTransferDate" runat="server" /></td></tr>
            <tr><td>Account Type</td><td><asp:DropDownList ID="ddlAccountType" runat="server" onchange="$id('btnAcoountTypeCHk').click()">
                <asp:ListItem Value="M" Text="Margin Pledge" /></asp:DropDownList></td></tr>
            <tr><td>UnPledge/Invoke From</td><td><asp:DropDownList ID="ddlReleaseFromAc" runat="server" onchange="$id('btnTrsferTo').click()" /></td></tr>
            <tr><td>Release To</td><td><asp:DropDownList ID="ddlReleaseToAc" runat="server" /></td></tr>
            <tr><td>Clients</td><td><asp:RadioButton ID="rdbClientALL" runat="server" GroupName="Client" Checked="true" Text="All" onclick="ShowHide()" />
                <asp:RadioButton ID="rdbClientSelected" runat="server" GroupName="Client" Text="Selected" onclick="ShowHide()" /></td></tr>
            <tr id="trClient"><td></td><td><input type="text" id="txtClient" autocomplete="off" onkeyup="CallList(this, 'ContactName', event, '', Pick('Clients'))" />
                <span id="spnClients"></span> <a href="javascript:Clear('Clients', 'HiddenField_Client')">clear</a></td></tr>
            <tr><td>Scrips</td><td><asp:RadioButton ID="rdbScripAll" runat="server" GroupName="Scrip" Checked="true" Text="All" onclick="ShowHide()" />
                <asp:RadioButton ID="rdbScripSelected" runat="server" GroupName="Scrip" Text="Selected" onclick="ShowHide()" /></td></tr>
            <tr id="trScrip"><td></td><td><input type="text" id="txtScrip" autocomplete="off" onkeyup="CallList(this, 'PledgeScrip', event, '', Pick('ScripsExchange'))" />
                <span id="spnScripsExchange"></span> <a href="javascript:Clear('ScripsExchange', 'HiddenField_Scrip')">clear</a></td></tr>
            <tr><td>Group By</td><td><asp:DropDownList ID="ddlGroup" runat="server" onchange="GroupChanged()">
                <asp:ListItem Value="0" Text="Branch" /><asp:ListItem Value="1" Text="Group" /></asp:DropDownList></td></tr>
            <tr id="trBranch"><td>Branches</td><td><asp:RadioButton ID="rdbranchAll" runat="server" GroupName="Branch" Checked="true" Text="All" onclick="ShowHide()" />
                <asp:RadioButton ID="rdbranchSelected" runat="server" GroupName="Branch" Text="Selected" onclick="ShowHide()" /></td></tr>
            <tr id="trBranchPick"><td></td><td><input type="text" id="txtBranch" autocomplete="off" onkeyup="CallList(this, 'Branch', event, '', Pick('Branch'))" />
                <span id="spnBranch"></span> <a href="javascript:Clear('Branch', 'HiddenField_Branch')">clear</a></td></tr>
            <tr id="trGroup"><td>Group Type</td><td><asp:DropDownList ID="ddlgrouptype" runat="server" onchange="Clear('Group', 'HiddenField_Group')">
                <asp:ListItem Value="0" Text="Select GroupType" /></asp:DropDownList>
                <asp:RadioButton ID="rdddlgrouptypeAll" runat="server" GroupName="GroupType" Checked="true" Text="All" onclick="ShowHide()" />
                <asp:RadioButton ID="rdddlgrouptypeSelected" runat="server" GroupName="GroupType" Text="Selected" onclick="ShowHide()" /></td></tr>
            <tr id="trGroupPick"><td></td><td><input type="text" id="txtGroup" autocomplete="off" onkeyup="CallList(this, 'Group', event, $id('ddlgrouptype').value, Pick('Group'))" />
                <span id="spnGroup"></span> <a href="javascript:Clear('Group', 'HiddenField_Group')">clear</a></td></tr>
            <tr><td>Remarks</td><td><asp:TextBox ID="txtRemarks" runat="server" /></td></tr>
        </table>
        <asp:HiddenField ID="HiddenField_Client" runat="server" />
        <asp:HiddenField ID="HiddenField_Scrip" runat="server" />
        <asp:HiddenField ID="HiddenField_Branch" runat="server" />
        <asp:HiddenField ID="HiddenField_Group" runat="server" />
        <asp:Button ID="btnshow" runat="server" Text="Show" OnClick="btnshow_Click" />
        <asp:Button ID="btnhide" runat="server" style="display:none" OnClick="btnhide_Click" />
        <asp:Button ID="btnTrsferTo" runat="server" style="display:none" OnClick="btnTrsferTo_Click" />
        <asp:Button ID="btnAcoountTypeCHk" runat="server" style="display:none" OnClick="btnAcoountTypeCHk_Click" />
        <div id="divdisplay" runat="server"></div>
        <div id="divProcess" style="display:none">
            <asp:Button ID="btnProcessing1" runat="server" Text="Release Selected" OnClick="btnProcessing1_Click" />
            <asp:GridView ID="grdInterAcTransfer" runat="server" AutoGenerateColumns="false" OnRowCreated="grdInterAcTransfer_RowCreated" OnRowDataBound="grdInterAcTransfer_RowDataBound">
                <Columns>
                    <asp:TemplateField HeaderText="Select"><ItemTemplate><asp:CheckBox ID="chkSelected" runat="server" /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Client"><ItemTemplate><%# Eval("ClientName") %> [<asp:Label ID="lblCustomerID" runat="server" Text='<%# Eval("CustomerID") %>' />]</ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Scrip"><ItemTemplate><%# Eval("ProductName") %><asp:Label ID="lblProductid" runat="server" style="display:none" Text='<%# Eval("Productid") %>' /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="ISIN"><ItemTemplate><asp:Label ID="lblIsin" runat="server" Text='<%# Eval("Isin") %>' /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Pledged Qty"><ItemTemplate><asp:Label ID="lblQuantity" runat="server" Text='<%# Eval("Quantity") %>' /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Released Qty"><ItemTemplate><asp:Label ID="lblReleaseQty" runat="server" Text='<%# Eval("ReleaseQty") %>' /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Release Qty"><ItemTemplate><asp:TextBox ID="txtReleaseQty" runat="server" Text='<%# Eval("Quantity") %>' /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Segment"><ItemTemplate><asp:Label ID="lblSegID" runat="server" Text='<%# Eval("SegID") %>' /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Reference"><ItemTemplate><asp:Label ID="lblReference" runat="server" Text='<%# Eval("Reference") %>' /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Client DP Id"><ItemTemplate><asp:Label ID="lblClientdPdID" runat="server" Text='<%# Eval("ClientdPdID") %>' /></ItemTemplate></asp:TemplateField>
                    <asp:TemplateField HeaderText="Client DP"><ItemTemplate><asp:Label ID="lblClientDP" runat="server" Text='<%# Eval("ClientDP") %>' /></ItemTemplate></asp:TemplateField>
                </Columns>
            </asp:GridView>
            <asp:Button ID="btnProcessing2" runat="server" Text="Release Selected" OnClick="btnProcessing2_Click" />
        </div>
    </form>
</body>
</html>
