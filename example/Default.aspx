<%@ Page Language="C#" %>
<%@ Import Namespace="GARTALIN" %>
<script runat="server">
    // The approval button and the step list of one document, as the application's pages show them.
    protected void Page_Load(object sender, EventArgs e)
    {
        AuditBusinessLogic logic = new AuditBusinessLogic(DataBaseTypes.Oracle, "OraConn");
        string barcode = logic.GetQueryValue("barcode") ?? "DOC-1", user = logic.GetQueryValue("user") ?? "u2";
        logic.Audits(user, "EX", barcode, 10, "Apply", "审核", btnAudit);
        logic.AuditsSteps("EX", barcode, 10, hidStepSHList, hidStepSHcurrent);
        lblDoc.Text = HttpUtility.HtmlEncode(barcode + " / " + user);
        lblSteps.Text = HttpUtility.HtmlEncode(hidStepSHList.Value);
    }
</script>
<html>
<head><meta charset="utf-8" /><title>审核</title></head>
<body>
<form id="form1" runat="server">
    <p><asp:Label ID="lblDoc" runat="server" /></p>
    <p><asp:Button ID="btnAudit" runat="server" Text="审核" /></p>
    <pre><asp:Label ID="lblSteps" runat="server" /></pre>
    <asp:HiddenField ID="hidStepSHList" runat="server" />
    <asp:HiddenField ID="hidStepSHcurrent" runat="server" />
</form>
</body>
</html>
