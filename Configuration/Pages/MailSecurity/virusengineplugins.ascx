<%@ Control Language="C#" AutoEventWireup="false" Inherits="SelraNix.Configuration.VirusEngineList" %>
<%-- Engine list tab; no page of the tree hosts it. --%>
