/// <summary>
/// Pairs a path type and placement direction with a validity flag, which the two-argument
/// constructor sets to true.
/// </summary>
public struct PathEvaluation {
    public bool isValid;
    public AutoPathType pathType;
    public int placeDir;

    public PathEvaluation(AutoPathType inPathType, int inPlaceDir) {
        pathType = inPathType;
        placeDir = inPlaceDir;
        isValid = true;
    }

    public PathEvaluation(AutoPathType inPathType, int inPlaceDir, bool inIsValid) {
        pathType = inPathType;
        placeDir = inPlaceDir;
        isValid = inIsValid;
    }
}
