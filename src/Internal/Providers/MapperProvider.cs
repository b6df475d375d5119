using System;
using AutoMapper;

namespace act.web.api.Internal.Providers
{
    /// <summary>
    /// Builds the site's maps once per process: ActProfile fills the static Mapper, whose instance
    /// every caller then shares.
    /// </summary>
    public class MapperProvider
    {
        static readonly Lazy<IMapper> mapper = new Lazy<IMapper>(() =>
        {
            new ActProfile();
            return Mapper.Instance;
        });

        public IMapper GetMapper()
        {
            return mapper.Value;
        }
    }
}
