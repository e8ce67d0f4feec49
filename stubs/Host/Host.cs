// Stand-in for the host design program: loads the subassembly by name and calls its four methods.
using System;

class Host {
    static void Main() {
        Type type = Type.GetType("Subassembly.RoadRehabilitation_OTx2017, RoadRehabilitation_OTx2017", true);
        object subassembly = Activator.CreateInstance(type);
        foreach (string method in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" }) {
            type.GetMethod(method).Invoke(subassembly, null);
        }
    }
}
