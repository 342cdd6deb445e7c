/*
 * Holds the name, value and fixation chosen in a boolean edit dialog, and sizes the dialog from
 * the length of the name.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Jalmenex.STEditor.Infrastructure.Adapters.Simulation.ViewModels;
internal sealed class BooleanVariableEditorViewModel : ObservableRecipient
{
    private const int FittedCharactersCount = 17;
    private const int MaxCharactersCount = 25;
    private const int DefaultWidth = 250;
    private const int PixelsPerCharacter = 7;
    public BooleanVariableEditorViewModel(string variableName) => VariableName = variableName;
    public string VariableName { get; set; }
    public bool IsFixed { get; set; }
    public bool Value { get; set; }

    public double Width
    {
        get
        {
            // Names of up to 17 characters get a width of 250, and longer ones add 7 per extra
            // character, capped at 25 characters, so the most is 306; a 20-character name gives
            // 271.
            var valueLength = VariableName.Length < MaxCharactersCount ? VariableName.Length : MaxCharactersCount;
            return valueLength <= FittedCharactersCount
                ? DefaultWidth
                : DefaultWidth + (valueLength - FittedCharactersCount) * PixelsPerCharacter;
        }
    }

    public double Height => 160;
}
