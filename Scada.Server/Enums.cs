namespace Scada.Server.Enums
{
    /// <summary>
    /// How a rule compares the channel's value with its JudgeContent.
    /// </summary>
    public enum AlarmRule
    {
        Eq,
        Neq,
        Larger,
        Less,
        EqLarger,
        EqLess,
        True,
        False,
        In,
        NotIn
    }

    /// <summary>
    /// Which figure of the channel's value a rule compares.
    /// </summary>
    public enum RuleContentType
    {
        ItemValue,
        ArrayAverageValue,
        ArraySumValue,
        ArrayMaxValue,
        ArrayMinValue,
        StringCharacterCount,
        ArrayLength
    }
}
