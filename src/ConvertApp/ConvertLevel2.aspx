<%@ Page Language="C#" AutoEventWireup="true" Inherits="ConvertApp.ConvertLevel2" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>DBantlr - Level 2</title></head>
<body>
  <p><a href="Default.aspx">Level 1</a> | <a href="BatchUpload.aspx">Batch upload</a> | <a href="ConvertLevel2.aspx">Level 2</a> | <a href="About.aspx">About</a> | <a href="Contact.aspx">Contact</a></p>
  <form id="form1" runat="server">
    <h2>Level 2: convert to Oracle SQL</h2>
    <asp:DropDownList ID="DropDownListBusProc" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListBusProc_SelectedIndexChanged" />
    <asp:DropDownList ID="DropDownListProg" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListProg_SelectedIndexChanged" />
    <asp:Button ID="Button1" runat="server" Text="Convert" OnClick="Button1_Click" />
    <div id="divMsg" runat="server" visible="false">This program is already converted.</div>
    <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="true" />
  </form>
</body>
</html>
