namespace act.web.api.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class baseline : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(baseline));
        
        string IMigrationMetadata.Id
        {
            get { return "201810262115576_baseline"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
