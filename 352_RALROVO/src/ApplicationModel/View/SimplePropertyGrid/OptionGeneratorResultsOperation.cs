namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    public enum OptionGeneratorResultsOperation
    {
        ConcatDistinct, Intersect
    }
}
