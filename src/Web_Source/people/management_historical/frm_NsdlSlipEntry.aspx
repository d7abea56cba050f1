<%@ Page Language="C#" AutoEventWireup="true" CodeFile="frm_NsdlSlipEntry.aspx.cs" Inherits="management_frm_NsdlSlipEntry" %>
<html>
<head><title>NSDL Slip Entry</title><script type="text/javascript" src="../../../js/common.js"></script></head>
<body>
<form id="form1" runat="server" target="_blank">
  Client: <asp:DropDownList ID="ddlClient" runat="server" DataTextField="name" DataValueField="nsdlclients_benaccountid" /><br />
  Transaction Type: <asp:DropDownList ID="ddlType" runat="server">
    <asp:ListItem Value="1">Market</asp:ListItem><asp:ListItem Value="2">Off-Market</asp:ListItem><asp:ListItem Value="3">Early-Payin</asp:ListItem>
    <asp:ListItem Value="4">Inter-Depository</asp:ListItem><asp:ListItem Value="5">Inter-Settlement</asp:ListItem><asp:ListItem Value="6">On-Market</asp:ListItem>
    <asp:ListItem Value="7">Delivery-Out</asp:ListItem><asp:ListItem Value="8">CM pool to pool</asp:ListItem></asp:DropDownList><br />
  Slip No.: <asp:TextBox ID="txtSlip" runat="server" /><br />
  Execution Date: <asp:TextBox ID="txtExecDate" runat="server" /> Transaction Date: <asp:TextBox ID="txtTranDate" runat="server" /><br />
  <asp:Button ID="btnOpen" runat="server" Text="Enter Lines" OnClick="btnOpen_Click" />
</form>
</body>
</html>
