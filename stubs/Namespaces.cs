// Stand-ins for namespaces that the game's files import and use nothing of: the Text Animator asset
// (Febucci.UI, imported by ChoiceBtn.cs) and Unity's editor (UnityEditor, imported by Parser.2.cs).
namespace Febucci.UI
{
    internal class Imported { }
}

namespace UnityEditor
{
    internal class Imported { }
}
