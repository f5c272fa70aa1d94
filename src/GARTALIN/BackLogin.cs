/*
 * Checks text against numeric regex patterns and, when the request has an rhloginbackid query key,
 * registers a startup script announcing session expiry and sending the user to Login.aspx. Each
 * page class does this in its constructor, so creating one during page processing registers the
 * script. Both use the key RHLoginBack, so on one page only the first registration takes effect.
 */
using System.Web;
using System.Web.UI;

namespace GARTALIN
{
    //输入框限制(只能输入数字)
    public class DataType
    {
        public bool IsNumeric(string value)
        {
            // Every part is optional, so an empty string, a lone sign or a lone dot also match;
            // "-3.5" and ".5" match, "1e5" does not.
            return System.Text.RegularExpressions.Regex.IsMatch(value, @"^[+-]?\d*[.]?\d*$");
        }
        public bool IsInt(string value)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(value, @"^[+-]?\d*$");
        }
        public bool IsUnsign(string value)
        {
            // Like IsNumeric without a sign, so "-1" fails while "1." passes.
            return System.Text.RegularExpressions.Regex.IsMatch(value, @"^\d*[.]?\d*$");
        }
    }
    //会话过期提示(PC端)
    public class BackLogin
    {
        public BackLogin(Page page)
        {
            if (page.Request.QueryString["rhloginbackid"] != null)
            {
                // Framed or top-level, the same steps run: alert, send the top window to
                // Login.aspx, open a near-full-screen login window, then close the parent or top.
                page.RegisterStartupScript("RHLoginBack", @"<script>if(top.location!==self.location){alert('会话过期，请重新登录！');window.top.location.href='Login.aspx';var b=window.open('Login.aspx','window'+new Date().valueOf(),'width='+(window.screen.availWidth-10)+',height='+(window.screen.availHeight-175)+',status=yes,toolbar=yes,location=yes,resizable=yes,scrollbars=yes ,menubar=yes');b.moveTo(0,0);window.a=null;window.open('','_parent','');parent.close()||top.close()}else{alert('会话过期，请重新登录！');window.top.location.href='Login.aspx';var b=window.open('Login.aspx','window'+new Date().valueOf(),'width='+(window.screen.availWidth-10)+',height='+(window.screen.availHeight-175)+',status=yes,toolbar=yes,location=yes,resizable=yes,scrollbars=yes ,menubar=yes');b.moveTo(0,0);window.a=null;window.open('','_parent','');parent.close()||top.close()}
</script>");
            }
        }
    }
    //会话过期提示(WAP端)
    public class BackLoginWap
    {
        public BackLoginWap(Page page)
        {
            if (page.Request.QueryString["rhloginbackid"] != null)
            {
                // The message goes through a page-level showalert call whose callback does the
                // redirect, so that function must exist on the page.
                page.RegisterStartupScript("RHLoginBack", @"<script>function backLoginInFrame(){window.top.location.href='Login.aspx';var b=window.open('Login.aspx','window'+new Date().valueOf(),'width='+(window.screen.availWidth-10)+',height='+(window.screen.availHeight-175)+',status=yes,toolbar=yes,location=yes,resizable=yes,scrollbars=yes ,menubar=yes');b.moveTo(0,0);window.a=null;window.open('','_parent','');parent.close()||top.close()};function backLoginOnTop(){window.top.location.href='Login.aspx';var b=window.open('Login.aspx','window'+new Date().valueOf(),'width='+(window.screen.availWidth-10)+',height='+(window.screen.availHeight-175)+',status=yes,toolbar=yes,location=yes,resizable=yes,scrollbars=yes ,menubar=yes');b.moveTo(0,0);window.a=null;window.open('','_parent','');parent.close()||top.close()};if(top.location!==self.location){showalert('会话过期，请重新登录！','','error',backLoginInFrame)}else{showalert('会话过期，请重新登录！','','error',backLoginOnTop)}</script>");
            }
        }
    }
}
