// Stands in for two libraries the game only imports and never uses: EasyTouch (HedgehogTeam.EasyTouch) and
// a Utils library. `using X;` of another assembly's namespace fails (CS0246) unless a type is declared in it,
// so each holds one internal placeholder.
namespace HedgehogTeam.EasyTouch { internal static class Placeholder { } }
namespace Utils { internal static class Placeholder { } }
