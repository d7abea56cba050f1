<%@ Page Language="C#" AutoEventWireup="true" CodeFile="frm_IACXClosingRates.aspx.cs" Inherits="management_frm_IACXClosingRates" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Closing Rates Import</title>
    <script type="text/javascript" src="../../js/common.js"></script>
    <script type="text/javascript">
        function PageLoad() { HideShowGrid('0'); height(); }
        function HideShowGrid(show) { document.getElementById('divMissingProducts').style.display = show == '1' ? '' : 'none'; height(); }
    </script>
</head>
<body>
    <form id="form1" runat="server" enctype="multipart/form-data">
        <h3>Closing Rates Import</h3>
        Closing Rates File (CSV): <asp:FileUpload ID="OFDSelectFile" runat="server" />
        <asp:Button ID="BtnSave" runat="server" Text="Import" OnClick="BtnSave_Click" />
        <div id="divMissingProducts">
            <h4>Products Not In The Product Master</h4>
            <asp:GridView ID="GvMissingProducts" runat="server" />
        </div>
    </form>
</body>
</html>
