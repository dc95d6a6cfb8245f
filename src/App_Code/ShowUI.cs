/*
 * Writes ready-made HTML straight into the current response: two full error pages that end the
 * request, and a loading overlay that is flushed to the browser early. The error pages place the
 * caller's message in a styled panel, with buttons to go back and to return to the login page; the
 * public variant also has a button that closes the window. The overlay's script starts three
 * timers that run until the page calls remove_loading.
 */
using System.Web;
using System.Web.UI;
namespace Elrorex.App_Code
{
    /// <summary>
    /// Holds no state; every method writes to HttpContext.Current.Response.
    /// </summary>
    public class ShowUI
    {       
        //打开页面
        public void ShowPage(string Msg)
        {
            // The stylesheet, icon and login links are relative, so they reach the site root only
            // from a page one folder below it.
            System.Web.HttpContext.Current.Response.Write("<html><head><meta charset=\"utf-8\" /> <title>浏览异常</title> <link rel='shortcut icon' href='../Images/favicon.ico' >  <link href=\"../assets/css/bootstrap.min.css\" rel=\"stylesheet\" />\t<link rel=\"stylesheet\" href=\"../assets/css/font-awesome.min.css\" /> <link rel=\"stylesheet\" href=\"../assets/css/ace.min.css\" />\t</head> <body> <div class=\"page-content\"> <div class=\"row\"> <div class=\" col-sm-offset-2 col-sm-8\"> <div class=\"error-container\"> <div class=\"well\"> <h1 class=\"grey lighter smaller\"> <span class=\"red bigger-125\"><i class=\"icon-wrench icon-animated-wrench bigger-125\"></i> 发生错误 <i class=\"icon-random\"></i></span>  </h1><div class=\"space\"></div> <div> <ul class=\"list-unstyled spaced inline bigger-110 margin-15\"> <h3><li><i class=\"icon-hand-right blue\"></i> " + Msg + "</li></h3> </ul></div> <hr /><div class=\"space\"></div> <div class=\"center\"><a href=\"JavaScript:history.go(-1)\" class=\"btn btn-grey\"> <i class=\"icon-reply\"></i>返回上一页</a> <a href=\"../Login.aspx\" class=\"btn btn-primary\"><i class=\"icon-key\"></i> 重新登陆</a></div></div></div> </div></div></div></body></html>");
            // Response.End stops the request here, so no later page output is sent and the
            // caller's code after this call does not run.
            System.Web.HttpContext.Current.Response.End();
        }

        //打开页面
        public void ShowPagePublic(string Msg)
        {
            // Same page as ShowPage, but with a different heading text and icon, a centred
            // heading, and an extra button that closes the browser window.
            System.Web.HttpContext.Current.Response.Write("<html><head><meta charset=\"utf-8\" /> <title>浏览异常</title> <link rel='shortcut icon' href='../Images/favicon.ico' >  <link href=\"../assets/css/bootstrap.min.css\" rel=\"stylesheet\" />\t<link rel=\"stylesheet\" href=\"../assets/css/font-awesome.min.css\" /> <link rel=\"stylesheet\" href=\"../assets/css/ace.min.css\" />\t</head> <body> <div class=\"page-content\"> <div class=\"row\"> <div class=\" col-sm-offset-2 col-sm-8\"> <div class=\"error-container\"> <div class=\"well\"> <h1 class=\"grey lighter smaller center\"> <span class=\"red bigger-125\"><i class=\"icon-wrench icon-animated-wrench bigger-125 \"></i> 发生异常 <i class=\"icon-exclamation-sign\"></i></span> </h1> <hr /><div class=\"space\"></div> <div> <ul class=\"list-unstyled spaced inline bigger-110 margin-15\"> <h3><li><i class=\"icon-hand-right blue\"></i> " + Msg + "</li></h3> </ul></div> <hr /><div class=\"space\"></div> <div class=\"center\"> <a href=\"JavaScript:history.go(-1)\" class=\"btn btn-grey\"><i class=\"icon-reply\"></i>返回上一页</a> <a href=\"JavaScript:window.close()\" class=\"btn btn-danger\"><i class=\"icon-exclamation-sign\"></i>关闭</a> <a href=\"../Login.aspx\" class=\"btn btn-primary\"><i class=\"icon-key\"></i>重新登陆</a> </div></div></div> </div></div></div></body></html>");
            // Ends the request in the same way as ShowPage.
            System.Web.HttpContext.Current.Response.End();
        }

        //打开处理界面
        public void initJavascript()
        {
            // Writes the script, the style and the markup in that order within one output. The
            // script's functions look up their elements by id on each tick, so they find the
            // markup written after them.
            System.Web.HttpContext.Current.Response.Write("<script language=JavaScript type=text/javascript>");
            System.Web.HttpContext.Current.Response.Write("var timeout=0;");
            System.Web.HttpContext.Current.Response.Write("function showtime()");
            System.Web.HttpContext.Current.Response.Write("{");
            System.Web.HttpContext.Current.Response.Write("timeout++;");
            System.Web.HttpContext.Current.Response.Write("document.getElementById('time').innerText=timeout;");
            System.Web.HttpContext.Current.Response.Write("}");
            System.Web.HttpContext.Current.Response.Write("var timeout2=0;");
            System.Web.HttpContext.Current.Response.Write("var dotstr='.....';");
            System.Web.HttpContext.Current.Response.Write("function showdot()");
            System.Web.HttpContext.Current.Response.Write("{");
            System.Web.HttpContext.Current.Response.Write("timeout2++;");
            // showdot cycles through 1, 2, 3 and 0 dots, because timeout2 % 4 limits the substring
            // length.
            System.Web.HttpContext.Current.Response.Write("document.getElementById('dot').innerText=dotstr.substring(0,timeout2%4);");
            System.Web.HttpContext.Current.Response.Write("}");
            // Three timers run: the bar every 20 ms, the seconds counter every second, and the
            // dots every half second.
            System.Web.HttpContext.Current.Response.Write("var t_id = setInterval(animate,20);");
            System.Web.HttpContext.Current.Response.Write("var t_time = setInterval(showtime,1000);");
            System.Web.HttpContext.Current.Response.Write("var t_dot = setInterval(showdot,500);");
            System.Web.HttpContext.Current.Response.Write("var pos=0;var dir=2;var len=0;");
            System.Web.HttpContext.Current.Response.Write("function animate(){");
            System.Web.HttpContext.Current.Response.Write("var elem = document.getElementById('progress');");
            // Ticks that run before the progress element exists do nothing.
            System.Web.HttpContext.Current.Response.Write("if(elem != null) {");
            // Trace from pos 0, len 0: the bar grows by 2 per tick until len is 34, then slides
            // right by 2 per tick. At pos 80 it shrinks to 32; from then on len>32 and pos>90 are
            // both false, so it stays in place and shrinks to 0, and then pos resets to 0.
            System.Web.HttpContext.Current.Response.Write("if (pos==0) len += dir;");
            System.Web.HttpContext.Current.Response.Write("if (len>32 || pos>90) pos += dir;");
            System.Web.HttpContext.Current.Response.Write("if (pos>79) len -= dir;");
            System.Web.HttpContext.Current.Response.Write(" if (pos>79 && len==0) pos=0;");
            System.Web.HttpContext.Current.Response.Write("elem.style.left = pos;");
            System.Web.HttpContext.Current.Response.Write("elem.style.width = len;");
            System.Web.HttpContext.Current.Response.Write("}}");
            // Nothing written here calls remove_loading. The page must call it when its content is
            // ready, or the timers keep running and the overlay stays visible.
            System.Web.HttpContext.Current.Response.Write("function remove_loading() {");
            System.Web.HttpContext.Current.Response.Write(" this.clearInterval(t_id);");
            System.Web.HttpContext.Current.Response.Write(" this.clearInterval(t_time);");
            System.Web.HttpContext.Current.Response.Write(" this.clearInterval(t_dot);");
            System.Web.HttpContext.Current.Response.Write("var targelem = document.getElementById('loader_container');");
            System.Web.HttpContext.Current.Response.Write("targelem.style.display='none';");
            System.Web.HttpContext.Current.Response.Write("targelem.style.visibility='hidden';");
            System.Web.HttpContext.Current.Response.Write("}");
            System.Web.HttpContext.Current.Response.Write("</script>");
            System.Web.HttpContext.Current.Response.Write("<style>");
            // The container is absolutely positioned 40% from the top across the full width, so it
            // covers whatever the page draws there.
            System.Web.HttpContext.Current.Response.Write("#loader_container {text-align:center; position:absolute; top:40%; width:100%; left: 0;}");
            System.Web.HttpContext.Current.Response.Write("#loader {font-family:Tahoma, Helvetica, sans; font-size:11.5px; color:#000000; background-color:#FFFFFF; padding:4px 0 8px 0; margin:0 auto; display:block; width:130px; border:1px solid #5a667b; text-align:left; z-index:2px;}");
            System.Web.HttpContext.Current.Response.Write("#progress {height:5px; font-size:1px; width:1px; position:relative; top:1px; left:0px; background-color:#8894a8;}");
            System.Web.HttpContext.Current.Response.Write("#loader_bg {background-color:#e4e7eb; position:relative; top:4px; left:2px; height:7px; width:124px; font-size:1px;}");
            System.Web.HttpContext.Current.Response.Write("</style>");
            System.Web.HttpContext.Current.Response.Write("<div id=loader_container>");
            System.Web.HttpContext.Current.Response.Write("<div id=loader>");
            // The time and dot spans are the targets that showtime and showdot update.
            System.Web.HttpContext.Current.Response.Write("<div style='position:relative; left:5px'><span id=time style='font-size:12px;color:#ff0000;font-weight:bold;width:30px;'>0</span>頁面加載中<span id=dot style='font-size:12px;'></span></div>");
            System.Web.HttpContext.Current.Response.Write("<div id=loader_bg><div id=progress> </div></div>");
            System.Web.HttpContext.Current.Response.Write("</div></div>");
            // Flush sends the overlay to the browser now, before the rest of the page is produced.
            System.Web.HttpContext.Current.Response.Flush();
        }
    }
}
