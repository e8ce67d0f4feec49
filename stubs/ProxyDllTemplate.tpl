// Stand-in for the host program's proxy template: the class and the four calls the subassembly looks up.
namespace Autodesk.SubassemblyComposer.CivilRuntime {
public class %SubassemblyClassName_Proxy% {
    static void Say(string call) {
        System.Console.WriteLine(call + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
    }
    public void Draw() { Say("Draw"); }
    public void GetLogicalNames() { Say("GetLogicalNames"); }
    public void GetInputParameters() { Say("GetInputParameters"); }
    public void GetOutputParameters() { Say("GetOutputParameters"); }
}
}
