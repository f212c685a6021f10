<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelraNix.Configuration.CallHome" %>
<%-- "Buy now" (109 CallHome): tells the licence server why and goes on to the vendor's purchase address. --%>
<!DOCTYPE html>
<html><body><form id="form1" runat="server"></form></body></html>
