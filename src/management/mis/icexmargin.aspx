<%@ Page Language="C#" AutoEventWireup="true" CodeFile="icexmargin.aspx.cs" Inherits="management_icexmargin" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>ICEX Margin Import</title>
    <script type="text/javascript" src="../../js/common.js"></script>
</head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h3>ICEX Margin Import</h3>
        Margin File (CSV): <asp:FileUpload ID="ICEXMarginSelectFile" runat="server" />
        <asp:Button ID="BtnSave" runat="server" Text="Import" OnClick="BtnSave_Click" />
    </form>
</body>
</html>
