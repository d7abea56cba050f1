<%@ Page Language="C#" AutoEventWireup="true" CodeFile="frm_Attendance_EmployeeWise_fromMyPage.aspx.cs" Inherits="management_frm_Attendance_EmployeeWise_fromMyPage" %>
<%@ Register Assembly="DevExpress.Web" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>My Attendance</title>
    <script type="text/javascript" src="../../js/common.js"></script>
    <script type="text/javascript">
        // Called at start ('n': nothing listed) and after listing (the number of days): shows the list when there is one.
        function PageLoad(rows) {
            document.getElementById('divGrid').style.display = rows == 'n' ? 'none' : '';
            height();
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <table>
            <tr><td>Company</td><td><asp:DropDownList ID="cmbCompany" runat="server" /></td>
                <td>Branch</td><td><asp:DropDownList ID="cmbBranch" runat="server" /></td></tr>
            <tr><td>Employee</td><td colspan="3"><asp:TextBox ID="txtName" runat="server" />
                <asp:TextBox ID="txtName_hidden" runat="server" style="display:none" /></td></tr>
            <tr><td>From</td><td><dxe:ASPxDateEdit ID="cmbFromdate" runat="server" /></td>
                <td>To</td><td><dxe:ASPxDateEdit ID="cmbDate" runat="server" /></td></tr>
            <tr><td colspan="4"><asp:Button ID="btnShow" runat="server" Text="Show" OnClick="btnShow_Click" />
                <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" /></td></tr>
        </table>
        <div id="divGrid">
            <asp:GridView ID="grdUserAttendace" runat="server" AutoGenerateColumns="false" AllowSorting="true"
                OnRowDataBound="grdUserAttendace_RowDataBound" OnSorting="grdUserAttendace_Sorting">
                <Columns>
                    <asp:TemplateField HeaderText="Date" SortExpression="datetime">
                        <ItemTemplate><asp:Label ID="lblId" runat="server" Text='<%# Eval("date") %>' /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="Status">
                        <ItemTemplate>
                            <asp:DropDownList ID="cmbStatus" runat="server">
                                <asp:ListItem Value="P">Present</asp:ListItem>
                                <asp:ListItem Value="A">Absent</asp:ListItem>
                                <asp:ListItem Value="PL">Privilege Leave</asp:ListItem>
                                <asp:ListItem Value="CL">Casual Leave</asp:ListItem>
                                <asp:ListItem Value="SL">Sick Leave</asp:ListItem>
                                <asp:ListItem Value="PH">Holiday</asp:ListItem>
                                <asp:ListItem Value="WO">Weekly Off</asp:ListItem>
                                <asp:ListItem Value="OD">Official Delay</asp:ListItem>
                                <asp:ListItem Value="OV">Official Visit</asp:ListItem>
                            </asp:DropDownList>
                        </ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="In Time">
                        <ItemTemplate><asp:TextBox ID="txtINtime" runat="server" /></ItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="Out Time">
                        <ItemTemplate><asp:TextBox ID="txtOUTtime" runat="server" /></ItemTemplate>
                    </asp:TemplateField>
                </Columns>
            </asp:GridView>
        </div>
    </form>
</body>
</html>
