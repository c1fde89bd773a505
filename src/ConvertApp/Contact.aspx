<%@ Page Language="C#" AutoEventWireup="true" Inherits="ConvertApp.Contact" %>
<!DOCTYPE html>
<html>
<head><title>DBantlr - Contact</title></head>
<body>
  <p><a href="Default.aspx">Level 1</a> | <a href="BatchUpload.aspx">Batch upload</a> | <a href="ConvertLevel2.aspx">Level 2</a> | <a href="About.aspx">About</a> | <a href="Contact.aspx">Contact</a></p>
  <h2>Contact</h2><p>Questions about DBantlr go to the project's issue tracker.</p>
</body>
</html>
