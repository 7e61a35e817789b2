// Stand-in for the AvalonWizard library (third-party WPF wizard control): the look choices.
namespace AvalonWizard
{
    public enum WizardStyle
    {
        Aero,
        Classic,
        Modern
    }

    public enum AeroGlowStyle
    {
        None,
        KeepText,
        KeepGlowAndFont,
        KeepTextRender
    }
}
