/*
 * Numeric codes for data API request kinds, execution modes, queue status, query and list types,
 * data providers, and condition and join operators.
 */
namespace Ellano.Platform.DataSources.Enums
{
    public enum RequestTypesEnum
    {
        Select = 2,
        Action = 3,
        Update = 4,
        Delete = 5
    }

    /// <summary>
    /// Has the same names and numbers as RequestTypesEnum, so casting between the two keeps the
    /// meaning.
    /// </summary>
    public enum RequestType
    {
        Select = 2,
        Action = 3,
        Update = 4,
        Delete = 5
    }

    public enum ExecuteMethodProviderEnum
    {
        ExecuteNow = 1
    }

    public enum ExecutionType
    {
        None = 0,
        Method = 1,
        /// <summary>
        /// Customize shares value 1 with Method, so the two compare equal.
        /// </summary>
        Customize = 1,
        Report = 2,
        Form = 3,
        GenericDML = 4,
        Custom = 5
    }

    public enum ApiType
    {
        Platform = 1,
        Integration = 2
    }

    public enum ApiStatus
    {
        InQueue = 1,
        InProgress = 2,
        Completed = 3,
        Failed = 4
    }

    public enum QueryType
    {
        Builder = 1,
        Table = 2,
        TableName = 3
    }

    public enum DataListType
    {
        List = 1,
        Builder = 2,
        Report = 4
    }

    public enum DataProvider
    {
        Sql = 1,
        Integrations = 2
    }

    public enum ConditionType
    {
        And = 1,
        Or = 2
    }

    /// <summary>
    /// Equal = 1 matches the code that DataListCondition's SQL turns into 'equal'.
    /// </summary>
    public enum RelationalOperatorType
    {
        Equal = 1
    }

    public enum JoinType
    {
        Inner = 1,
        Left = 2,
        Right = 3
    }
}
