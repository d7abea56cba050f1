<%@ Page Language="C#" AutoEventWireup="true" CodeFile="crmMutualFund.aspx.cs" Inherits="management_crmMutualFund" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Mutual Fund Products</title>
    <script type="text/javascript" src="../../../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <h3>Mutual Fund Products</h3>
        <asp:SqlDataSource ID="MFDataSource" runat="server" ConnectionString="<%$ ConnectionStrings:crmConnectionString %>"
            SelectCommand="select mf_id, mf_name, mf_shortname, mf_amc, mf_schemetype, mf_isin from tbl_master_mutualfund order by mf_name"
            InsertCommand="insert into tbl_master_mutualfund (mf_name, mf_shortname, mf_amc, mf_schemetype, mf_isin) values (@mf_name, @mf_shortname, @mf_amc, @mf_schemetype, @mf_isin)"
            UpdateCommand="update tbl_master_mutualfund set mf_name=@mf_name, mf_shortname=@mf_shortname, mf_amc=@mf_amc, mf_schemetype=@mf_schemetype, mf_isin=@mf_isin where mf_id=@mf_id"
            DeleteCommand="delete from tbl_master_mutualfund where mf_id=@mf_id" />
        <dxwgv:ASPxGridView ID="ProductMF" runat="server" DataSourceID="MFDataSource" KeyFieldName="mf_id"
            OnHtmlRowCreated="ProductMF_HtmlRowCreated" OnHtmlEditFormCreated="ProductMF_HtmlEditFormCreated">
            <Columns>
                <dxwgv:GridViewDataTextColumn FieldName="mf_id" Visible="False" />
                <dxwgv:GridViewDataTextColumn FieldName="mf_name" Caption="Scheme Name" />
                <dxwgv:GridViewDataTextColumn FieldName="mf_shortname" Caption="Short Name" />
                <dxwgv:GridViewDataTextColumn FieldName="mf_amc" Caption="Fund House" />
                <dxwgv:GridViewDataTextColumn FieldName="mf_schemetype" Caption="Scheme Type" />
                <dxwgv:GridViewDataTextColumn FieldName="mf_isin" Caption="ISIN" />
                <dxwgv:GridViewCommandColumn Caption="">
                    <NewButton Visible="True" Text="Add New" />
                    <EditButton Visible="True" Text="Edit" />
                    <DeleteButton Visible="True" Text="Delete" />
                </dxwgv:GridViewCommandColumn>
            </Columns>
            <Templates>
                <EditForm>
                    Scheme Name: <asp:TextBox ID="txtName" runat="server" Text='<%# Bind("mf_name") %>' />
                    Short Name: <asp:TextBox ID="txtShortName" runat="server" Text='<%# Bind("mf_shortname") %>' />
                    Fund House: <asp:TextBox ID="txtAmc" runat="server" Text='<%# Bind("mf_amc") %>' />
                    Scheme Type: <asp:TextBox ID="txtSchemeType" runat="server" Text='<%# Bind("mf_schemetype") %>' />
                    ISIN: <asp:TextBox ID="txtIsin" runat="server" Text='<%# Bind("mf_isin") %>' />
                    <dxwgv:ASPxGridViewTemplateReplacement ID="UpdateButton" runat="server" ReplacementType="EditFormUpdateButton" />
                    <dxwgv:ASPxGridViewTemplateReplacement ID="CancelButton" runat="server" ReplacementType="EditFormCancelButton" />
                </EditForm>
            </Templates>
        </dxwgv:ASPxGridView>
    </form>
</body>
</html>
