using System.Web.Http;
using Owin;

namespace WebApiSelfHostWin
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            var config = new HttpConfiguration();
            config.EnableCors();
            // api/Main and api/Main?... pick the action by verb and query; an id, when given, is a number,
            // so api/StreamDevice/StartStream falls through to the route that names the action.
            config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new { id = RouteParameter.Optional }, new { id = @"\d*" });
            config.Routes.MapHttpRoute("ActionApi", "api/{controller}/{action}");
            app.UseWebApi(config);
        }
    }
}
