<%@ Page Language="C#" AutoEventWireup="true" CodeFile="frmProductCommodity_iframe.aspx.cs" Inherits="management_frmProductCommodity_iframe" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Commodity Products</title>
    <script type="text/javascript" src="../../js/common.js"></script>
    <script type="text/javascript">
        function $id(i) { return document.getElementById(i); }
        function AddProduct() { $id('hdnID').value = ''; panel.PerformCallback('Add'); }
        function EditProduct(id) { panel.PerformCallback('Edit~' + id); }
        // A new product (no hdnID) or the edited one, with its type and sub-type ("null" when the type has none).
        function SaveProduct() {
            var sub = $id('trSubType').style.display == 'none' || cSubType.GetValue() == null ? 'null' : cSubType.GetValue();
            panel.PerformCallback(($id('hdnID').value == '' ? 'Add_Save~' : 'Save~') + cType.GetValue() + '~' + sub);
        }
        // Sub-types show as the server says (S/H), else when the chosen type has any.
        function PanelInit(s) {
            var hs = s.cpHideShowProductSubType;
            $id('trSubType').style.display = (hs ? hs == 'S' : cSubType.GetItemCount() > 0) ? '' : 'none';
        }
        // The save answers; a saved product is listed by refreshing the grid.
        function PanelEndCallback(s) {
            var msg = s.cpIsInsert || s.cpIsExists;
            if (msg) alert(msg);
            if (msg == 'Successfully Saved' || msg == 'Successfully Changed And Saved.') grid.PerformCallback('');
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h3>Commodity Products</h3>
        <dxcp:ASPxCallbackPanel ID="ASPxCallbackPanel1" runat="server" ClientInstanceName="panel" OnCallback="ASPxCallbackPanel1_Callback"
            ClientSideEvents-Init="PanelInit" ClientSideEvents-EndCallback="PanelEndCallback">
            <asp:HiddenField ID="hdnID" runat="server" />
            <table>
                <tr><td>Product Name</td><td><asp:TextBox ID="txtProductName" runat="server" /></td></tr>
                <tr><td>Short Name</td><td><asp:TextBox ID="txtShortName" runat="server" /></td></tr>
                <tr><td>Type</td><td><dxe:ASPxComboBox ID="ddlType" runat="server" ClientInstanceName="cType"
                    ClientSideEvents-SelectedIndexChanged="function(s,e){ panel.PerformCallback('FillddlProductSubType'); }" /></td></tr>
                <tr id="trSubType"><td>Sub Type</td><td><dxe:ASPxComboBox ID="ddlSubType" runat="server" ClientInstanceName="cSubType" OnCallback="ddlSubType_Callback" /></td></tr>
                <tr><td colspan="2"><input type="button" value="Add New" onclick="AddProduct()" /> <input type="button" value="Save" onclick="SaveProduct()" /></td></tr>
            </table>
        </dxcp:ASPxCallbackPanel>
        <p>
            <input type="button" value="Filter" onclick="grid.PerformCallback('s')" />
            <input type="button" value="All Records" onclick="grid.PerformCallback('All')" />
            Export <dxe:ASPxComboBox ID="cmbExport" runat="server" AutoPostBack="True" OnSelectedIndexChanged="cmbExport_SelectedIndexChanged"
                ClientSideEvents-SelectedIndexChanged="function(s,e){ setTimeout(function(){ s.SetSelectedIndex(0); }, 1000); }">
                <Items>
                    <dxe:ListEditItem Text="PDF" Value="1" /><dxe:ListEditItem Text="XLS" Value="2" />
                    <dxe:ListEditItem Text="RTF" Value="3" /><dxe:ListEditItem Text="CSV" Value="4" />
                </Items>
            </dxe:ASPxComboBox>
        </p>
        <asp:SqlDataSource ID="sqlCommodity" runat="server" ConnectionString="<%$ ConnectionStrings:crmConnectionString %>" />
        <dxwgv:ASPxGridView ID="gridCommodities" runat="server" ClientInstanceName="grid" DataSourceID="sqlCommodity" KeyFieldName="Products_ID"
            OnCustomCallback="gridCommodities_CustomCallback" OnCustomJSProperties="gridCommodities_CustomJSProperties">
            <Columns>
                <dxwgv:GridViewDataTextColumn FieldName="Products_Name" Caption="Product Name" />
                <dxwgv:GridViewDataTextColumn FieldName="Products_ShortName" Caption="Short Name" />
                <dxwgv:GridViewDataTextColumn FieldName="SubTypeName" Caption="Sub Type" />
                <dxwgv:GridViewDataTextColumn Caption="Edit">
                    <DataItemTemplate><a href="javascript:EditProduct('<%# Eval("Products_ID") %>')">Edit</a></DataItemTemplate>
                </dxwgv:GridViewDataTextColumn>
            </Columns>
        </dxwgv:ASPxGridView>
        <dxwgv:ASPxGridViewExporter ID="exporter" runat="server" GridViewID="gridCommodities" FileName="CommodityProducts" />
    </form>
</body>
</html>
