<%@ WebHandler Language="C#" Class="SelraNix.Configuration.TemplateImageHandler" %>
