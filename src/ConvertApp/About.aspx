<%@ Page Language="C#" AutoEventWireup="true" Inherits="ConvertApp.About" %>
<!DOCTYPE html>
<html>
<head><title>DBantlr - About</title></head>
<body>
  <p><a href="Default.aspx">Level 1</a> | <a href="BatchUpload.aspx">Batch upload</a> | <a href="ConvertLevel2.aspx">Level 2</a> | <a href="About.aspx">About</a> | <a href="Contact.aspx">Contact</a></p>
  <h2>About</h2><p>DBantlr converts Teradata BTEQ scripts into Oracle SQL in two levels.</p>
</body>
</html>
