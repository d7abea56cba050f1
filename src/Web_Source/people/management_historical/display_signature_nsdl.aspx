<%@ Page Language="C#" AutoEventWireup="true" CodeFile="display_signature_nsdl.aspx.cs" Inherits="management_display_signature_nsdl" %>
<html>
<head><title>NSDL Slip Line Entry</title>
<script type="text/javascript" src="../../../js/common.js"></script>
<script type="text/javascript">
function $id(i) { return document.getElementById(i); }
// Shows the delivery-out choice only for a Delivery-Out slip and puts the cursor on the ISIN box.
function PageLoad() { $id('trDelivery').style.display = '<%= tran %>' == '7' ? '' : 'none'; $id('txtisin').focus(); }
function pageclose() { window.close(); }
// Asks Button1 again: for the free holding of the ISIN in Hiddenhold (the one picked or typed in txtisin), or (Hiddenhold " ") for the exchanges of hiddenex.
function askHolding(isin) { $id('Hiddenhold').value = isin; $id('Button1').click(); }
function askExchange(ex, dpid) { $id('hiddenex').value = ex; if (dpid != null) $id('Hiddendpidm').value = dpid; askHolding(' '); }
function CallAjaxisin(o, kind, e) { CallList(o, kind, e, '', askHolding); }
function CallAjax(o, kind, e) { CallList(o, kind, e); }
function CallAjaxto(o, kind, e) { CallList(o, kind, e); }
function CallAjaxdpid(o, kind, e) { CallList(o, kind, e); }
function CallAjaxclient(o, kind, e) { CallList(o, kind, e, '', kind == 'Searchcmbpidcdsl' ? function (id) { askExchange(id); } : null); }
function CallAjaxcmbpid(o, kind, e) { CallList(o, kind, e, '', function (id) { askExchange(id.split('~')[0], id.split('~')[1]); }); }
</script>
</head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<asp:HiddenField ID="hiddenex" runat="server" /><asp:HiddenField ID="Hiddendpidm" runat="server" /><asp:HiddenField ID="Hiddenhold" runat="server" />
<table>
  <tr><td>Client</td><td><asp:Label ID="lblname" runat="server" /> [<asp:Label ID="lblid" runat="server" />]</td></tr>
  <tr><td>Slip No.</td><td><asp:Label ID="lblslip" runat="server" /> &nbsp; Type: <asp:Label ID="lbltype" runat="server" /> &nbsp; ISINs held today: <asp:Label ID="lblhold" runat="server" /></td></tr>
  <tr><td>Market Type</td><td><asp:DropDownList ID="ddlmkt" runat="server" /> Settlement From <asp:TextBox ID="TextBox3" runat="server" autocomplete="off" /></td></tr>
  <tr><td>ISIN</td><td><asp:TextBox ID="txtisin" runat="server" autocomplete="off" oninput="$id('Hiddenhold').value = this.value.split('[')[0];" /> Free Holding <asp:TextBox ID="txtholding" runat="server" /> <asp:Button ID="Button1" runat="server" Text="Holding" OnClick="Button1_Click" /></td></tr>
  <tr><td>Quantity</td><td><asp:TextBox ID="txtqty" runat="server" /></td></tr>
  <tr id="trDelivery"><td>Delivery-Out</td><td><asp:RadioButtonList ID="RadioButtonList1" runat="server" RepeatDirection="Horizontal">
    <asp:ListItem Value="906" Selected="True">906 Delivery-Out</asp:ListItem><asp:ListItem Value="907">907 Irreversible Delivery-Out</asp:ListItem></asp:RadioButtonList></td></tr>
  <tr><td>Target DP ID</td><td><asp:TextBox ID="txtdpid3" runat="server" Width="40" ReadOnly="true" /> <asp:TextBox ID="txtdpid" runat="server" autocomplete="off" /></td></tr>
  <tr><td>Target Client ID</td><td><asp:TextBox ID="txtclient" runat="server" autocomplete="off" /></td></tr>
  <tr><td>CM BP ID</td><td><asp:TextBox ID="txtcmb" runat="server" autocomplete="off" /> CM ID <asp:TextBox ID="TextBox1" runat="server" /></td></tr>
  <tr><td>Exchange</td><td><asp:DropDownList ID="ddlexchange" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlexchange_SelectedIndexChanged" /></td></tr>
  <tr><td>Market Type To</td><td><asp:DropDownList ID="ddlmktto" runat="server" /> Settlement To <asp:TextBox ID="TextBox4" runat="server" autocomplete="off" /></td></tr>
</table>
<asp:Button ID="btnsave" runat="server" Text="Save" OnClick="btnsave_Click" />
<asp:Button ID="btncancel" runat="server" Text="Cancel" OnClick="btncancel_Click" />
</form>
</body>
</html>
