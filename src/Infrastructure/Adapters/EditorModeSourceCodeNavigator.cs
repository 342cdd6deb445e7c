/*
 * Resolves a source file id to an editor presenter and moves that presenter's selection to a given
 * location. If the shared presenter collection already holds a presenter for the id, that
 * presenter is reused. Otherwise one is built from the file's compilation unit and registered in
 * the collection, so later navigations to the same file find it there.
 */
using System;
using Jalmenex.STEditor.ApplicationLayer.BoundaryObjects;
using Jalmenex.STLanguage.Application.Adapters;
using Jalmenex.STLanguage.Application.BoundaryObjects;
using Jalmenex.STLanguage.Infrastructure.Adapters.Compilation;

namespace Jalmenex.STEditor.Infrastructure.Adapters;

public class EditorModeSourceCodeNavigator : ISourceCodeNavigator
{
    private readonly EditorPresenterCollection _presentersCollection;
    private readonly IUnitCollection _unitCollection;
    private readonly EditorPresenterFactory _editorPresenterFactory;

    public EditorModeSourceCodeNavigator(EditorPresenterCollection presentersCollection, IUnitCollection unitCollection, EditorPresenterFactory editorPresenterFactory)
    {
        _presentersCollection = presentersCollection;
        _unitCollection = unitCollection;
        _editorPresenterFactory = editorPresenterFactory;
    }

    /// <summary>
    /// Always returns true. A missing compilation unit surfaces as an exception from the lookup
    /// rather than as a false result.
    /// </summary>
    bool ISourceCodeNavigator.TryNavigateTo(NavigationData navigationData, string sourceFileId, EditorPresenterManager editorPresenterManager)
    {
        GetEditorPresenter(sourceFileId, editorPresenterManager).NavigateTo(navigationData);

        return true;
    }

    private EditorPresenter GetEditorPresenter(string sourceFileId, EditorPresenterManager editorPresenterManager)
    {
        if (_presentersCollection.ContainsBySourceFileId(sourceFileId))
            return _presentersCollection.GetBySourceFileId(sourceFileId);

        var unit = _unitCollection.GetCompilationUnit(sourceFileId);
        // Throws when no compilation unit exists for the id, so nothing is added to the collection
        // in that case.
        if (unit == null) throw new InvalidOperationException();

        var newEditorPresenter = _editorPresenterFactory.Create(unit, editorPresenterManager);

        // Registering here lets the first check find this presenter next time. That check also
        // keeps the underlying dictionary Add from throwing on a duplicate id.
        _presentersCollection.Add(sourceFileId,newEditorPresenter);

        return newEditorPresenter;
    }
}
