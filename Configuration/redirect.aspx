<%@ Page Language="C#" AutoEventWireup="false" Inherits="LANDETRO.Common.Web.FEViews.redirect" %>
