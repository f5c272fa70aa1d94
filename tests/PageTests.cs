using System.Web.UI;
using GARTALIN;
using Xunit;

namespace Tests
{
    public class PageTests
    {
        public static string Session(Page page)
        {
            var logic = new AuditBusinessLogic(page);
            return logic.model == null ? "none" : logic.model.MLogin_User_ID + "|" + logic.model.MAccount_Units + "|" + logic.model.MUserFName;
        }

        [Fact]
        public void SessionComesFromTheCookies()
        {
            var r = PageHost.Run(typeof(PageTests), "Session", "", "Login_User_ID=u1; Account_Units=ZH; UserFName=Wang");
            Assert.Contains("<result>u1|ZH|Wang</result>", r.Body);
            r = PageHost.Run(typeof(PageTests), "Session");
            Assert.Contains("<result>none</result>", r.Body);
            Assert.Contains("returnLogin('1')", r.Body);
        }
    }
}
