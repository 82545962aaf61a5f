using WeldaVio.Models;
using WeldaVio.SDK;
using Autofac;

namespace WeldaVio.Services
{
    public class AppService
    {
        private IWeldaVioClient _api;
        public IWeldaVioClient GetPreciousMetalsApi()
        {
           // Caches the first resolved client so later calls reuse it.
           if(_api == null)
            {
                _api = IoCContainer.Container.Resolve<IWeldaVioClient>();
            }
            return _api;
        }
    }
}
