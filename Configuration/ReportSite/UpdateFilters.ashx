<%@ WebHandler Language="C#" Class="MEC.Reporting.UI.UpdateFilters" %>
