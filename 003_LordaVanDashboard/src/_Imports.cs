#nullable enable
#pragma warning disable CS8019, CA1050
#pragma warning disable 1591

namespace LordaVan.Dashboard
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
#pragma warning restore CS8019, CA1050
#pragma warning restore 1591
