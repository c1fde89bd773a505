<%@ Application Language="C#" Inherits="ConvertApp.Global" %>
