<%@ Page Language="C#" AutoEventWireup="true" CodeFile="frmTradeCodeLink.aspx.cs" Inherits="management_frmTradeCodeLink" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Trade Code Link</title>
    <script type="text/javascript" src="../../../js/common.js"></script>
    <script type="text/javascript">
        // The link being edited is kept in the form (hdnEditId) across the panel's post-backs; "saved" after a save.
        function Edit(id) { hdnEditId().value = id; panel.PerformCallback('Edit~' + id); }
        function AddNew() { hdnEditId().value = ''; panel.PerformCallback('AddNew'); }
        function Save() {
            var id = hdnEditId().value;
            hdnEditId().value = 'saved';
            panel.PerformCallback(id ? 'SaveOld~' + id : 'SaveNew');
        }
        function Delete(id) { if (confirm('Delete this link?')) gridContract.PerformCallback('Delete~' + id); }
        function ShowFilter() { gridContract.PerformCallback('s'); }
        function AllRecords() { gridContract.PerformCallback('All'); }
        // After a save, reload the page so the list shows the change and the form starts empty.
        function EndCallBack(s) { if (hdnEditId().value == 'saved') location.replace(location.pathname); }
        function hdnEditId() { return document.getElementById('hdnEditId'); }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <h3>Trade Code Link</h3>
        <input type="hidden" id="hdnEditId" name="hdnEditId" value="<%= HttpUtility.HtmlAttributeEncode(Request.Form["hdnEditId"]) %>" />
        <a href="javascript:AddNew()">Add New</a> | <a href="javascript:ShowFilter()">Show Filter</a> | <a href="javascript:AllRecords()">All Records</a>
        <asp:SqlDataSource ID="gridStatusDataSource" runat="server" ConnectionString="<%$ ConnectionStrings:crmConnectionString %>" />
        <dxwgv:ASPxGridView ID="gridContract" runat="server" ClientInstanceName="gridContract" DataSourceID="gridStatusDataSource"
            KeyFieldName="TradeCodeLink_ID" OnCustomCallback="gridStatus_CustomCallback">
            <Columns>
                <dxwgv:GridViewDataTextColumn FieldName="TargeName" Caption="Target Client" />
                <dxwgv:GridViewDataTextColumn FieldName="SourceName" Caption="Source Client" />
                <dxwgv:GridViewDataTextColumn FieldName="SourceCompany" Caption="Source Company [Segment]" />
                <dxwgv:GridViewDataTextColumn FieldName="BrokerAc" Caption="Broker" />
                <dxwgv:GridViewDataTextColumn Caption="">
                    <DataItemTemplate>
                        <a href="javascript:Edit('<%# Eval("TradeCodeLink_ID") %>')">Edit</a>
                        <a href="javascript:Delete('<%# Eval("TradeCodeLink_ID") %>')">Delete</a>
                    </DataItemTemplate>
                </dxwgv:GridViewDataTextColumn>
            </Columns>
        </dxwgv:ASPxGridView>
        <dxcp:ASPxCallbackPanel ID="ASPxCallbackPanel1" runat="server" ClientInstanceName="panel" OnCallback="ASPxCallbackPanel1_Callback"
            OnCustomJSProperties="ASPxCallbackPanel1_CustomJSProperties" ClientSideEvents-EndCallback="function(s,e){EndCallBack(s);}">
            <p>Target Client: <asp:TextBox ID="txtTarget" runat="server" autocomplete="off" /><asp:HiddenField ID="txtTarget_hidden" runat="server" /></p>
            <p>Source Client: <asp:TextBox ID="txtSource" runat="server" autocomplete="off" /><asp:HiddenField ID="txtSource_hidden" runat="server" /></p>
            <p>Source Company [Segment]: <asp:DropDownList ID="cmbCompSeg" runat="server" /></p>
            <p>Broker: <asp:TextBox ID="txtBroker" runat="server" autocomplete="off" /><asp:HiddenField ID="txtBroker_hidden" runat="server" /></p>
            <input type="button" value="Save" onclick="Save()" />
        </dxcp:ASPxCallbackPanel>
    </form>
</body>
</html>
