// Stand-in for the host's ST-context message library: a unit with the units it uses.
namespace STContext.Messages;

/// <summary>A unit and the ids of the units it invokes or instantiates; the ids are copied when it is made.</summary>
public sealed class CompilationUnitWithInvocations
{
    public CompilationUnitWithInvocations(Guid unitId, IEnumerable<Guid> invokedUnitIds)
    {
        UnitId = unitId;
        InvokedUnitIds = invokedUnitIds.ToArray();
    }

    public Guid UnitId { get; }

    public IReadOnlyList<Guid> InvokedUnitIds { get; }
}
