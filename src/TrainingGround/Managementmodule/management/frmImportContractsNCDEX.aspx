<%@ Page Language="C#" AutoEventWireup="true" CodeFile="frmImportContractsNCDEX.aspx.cs" Inherits="management_frmImportContractsNCDEX" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>NCDEX Contracts Import</title>
    <script type="text/javascript" src="../../../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <h3>NCDEX Contracts Import</h3>
        Contract File (CSV): <asp:FileUpload ID="NCDEXSelectFile" runat="server" />
        <asp:Button ID="BtnSave" runat="server" Text="Import" OnClick="BtnSave_Click" />
    </form>
</body>
</html>
