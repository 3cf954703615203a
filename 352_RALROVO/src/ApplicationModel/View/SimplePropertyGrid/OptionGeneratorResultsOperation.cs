namespace RALROVO.ApplicationModel.View.SimplePropertyGrid
{
    public enum OptionGeneratorResultsOperation
    {
        ConcatDistinct, Intersect,
        // 419's terminal rules: the generator runs on the compound itself (PropertyGridImplementation's fallback)
        Replace,
        // 284's endpoint options: every target's options added to the list once (ConcatDistinct)
        AppendToExisting = ConcatDistinct
    }
}
