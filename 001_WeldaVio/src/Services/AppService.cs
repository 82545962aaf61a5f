using PreciousMetals.Core.Models;
using WeldaVio.Core;
using Autofac;

namespace WeldaVio.Services
{
    public class AppService
    {
        private WeldaVioApi _api;
        public WeldaVioApi GetPreciousMetalsApi()
        {
           // Caches the first resolved client so later calls reuse it; a container is built and
           // disposed only on that first call.
           if(_api == null)
            {
                using (IContainer  container = Core.Container.Container.Build())
                {
                    _api = container.Resolve<WeldaVioApi>();
                }
            }
            return _api;
        }
    }
}
