/*
 * Abstract visitor over DMX reference resolvers and elements; Dispose does nothing.
 */
using System;
using evveTix.CharacterAnimation.ImportExport.ValveDMX;

public abstract class ExportVisitorBase
    : IDisposable
{
    public abstract void VisitNode(DmxReferenceResolver resolver);
    public abstract void VisitElement(DmxElement element);
    public void Dispose()
    {
    }
}
