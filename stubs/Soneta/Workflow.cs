// Stand-in for the host's API (Soneta.Workflow), written for this add-on; not the product.
using Soneta.Business;
using Soneta.Types;

namespace Soneta.Workflow
{
    public class WorkflowModule
    {
        private readonly Session session;
        private WorkflowModule(Session session) => this.session = session;
        public static WorkflowModule GetInstance(ISessionable sessionable) => new(sessionable.Session);

        public WFDefsTable WFDefs => new(session);
        public WFWorkflowsTable WFWorkflows => new(session);
    }

    public class WFDefsTable : Table<WFDefinition>
    {
        internal WFDefsTable(Session session) : base(session) { }
        public Key<WFDefinition> WgSymbolu => new(this, d => [d.Symbol]);
    }

    public class WFWorkflowsTable : Table<WFWorkflow>
    {
        internal WFWorkflowsTable(Session session) : base(session) { }
        public SubKey<WFWorkflow> WgWorkflowDefinition => new(this, w => [w.Definition]);
    }

    [Table("WFDefs")]
    public class WFDefinition : Row
    {
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
    }

    /// <summary>A running workflow of a definition.</summary>
    [Table("WFWorkflows")]
    public class WFWorkflow : Row
    {
        public WFDefinition Definition { get; set; }
        public bool IsClosed { get; set; }
        public string Number { get; set; }
        public Date Data { get; set; }
    }
}
