<%@ Application Language="C#" Inherits="Configuration.Global" %>
