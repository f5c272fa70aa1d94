<%@ Page Language="C#" Inherits="Tests.JobPage" %>
<html><body><form id="form1" runat="server"></form></body></html>
