<%@ Page Language="C#" AutoEventWireup="true" Inherits="ConvertApp.BatchUpload" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>DBantlr - Batch upload</title></head>
<body>
  <p><a href="Default.aspx">Level 1</a> | <a href="BatchUpload.aspx">Batch upload</a> | <a href="ConvertLevel2.aspx">Level 2</a> | <a href="About.aspx">About</a> | <a href="Contact.aspx">Contact</a></p>
  <form id="form1" runat="server" enctype="multipart/form-data">
    <h2>Batch upload into a logical group</h2>
    <asp:DropDownList ID="DropDownListlogicalgrp" runat="server" />
    <asp:FileUpload ID="FileUpload1" runat="server" multiple="multiple" />
    <asp:Button ID="btnUpload" runat="server" Text="Upload" OnClick="Browse_Click" />
    <asp:Label ID="lblSuccess" runat="server" />
    <p>
      <asp:DropDownList ID="DropDownListBusProc" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListBusProc_SelectedIndexChanged" />
      <asp:DropDownList ID="DropDownListProg" runat="server" />
      <asp:Button ID="Button1" runat="server" Text="Show" OnClick="Button1_Click" />
    </p>
    <asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="true" />
  </form>
</body>
</html>
