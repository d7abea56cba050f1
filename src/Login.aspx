<%@ Page Language="C#" AutoEventWireup="true" CodeFile="Login.aspx.cs" Inherits="Login" %>
<html>
<head runat="server"><title>Back Office - Sign In</title><script type="text/javascript" src="js/common.js"></script></head>
<body>
<form id="form1" runat="server">
  <asp:Panel ID="pnlLogin" runat="server">
    <h3>Sign In</h3>
    User: <asp:TextBox ID="txtUser" runat="server" /><br />
    Password: <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /><br />
    Segment: <asp:DropDownList ID="ddlSegment" runat="server" DataTextField="seg_name" DataValueField="seg_id" /><br />
    <asp:Button ID="btnLogin" runat="server" Text="Sign In" OnClick="btnLogin_Click" />
    <asp:Label ID="lblMessage" runat="server" ForeColor="Red" />
  </asp:Panel>
  <asp:Panel ID="pnlMenu" runat="server" Visible="false">
    <h3>Welcome <asp:Label ID="lblUser" runat="server" /></h3>
    <asp:Repeater ID="rptMenu" runat="server">
      <ItemTemplate><a href="<%# ResolveUrl("~" + Eval("mnu_menuLink")) %>"><%# Eval("mnu_menuName") %></a><br /></ItemTemplate>
    </asp:Repeater>
    <a href="javascript:SignOff()">Sign Off</a>
  </asp:Panel>
</form>
</body>
</html>
