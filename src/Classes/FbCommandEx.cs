/*
 * Bundles query text, command type and Firebird parameters; Add creates each parameter, stores it
 * and returns it so the caller can set its value.
 */
using FirebirdSql.Data.FirebirdClient;
using System.Data;

namespace RentaRia.Classes;

public class FbCommandEx
{
    private List<FbParameter> _parameterList = new List<FbParameter>();

    public string Query { get; set; }
    public CommandType CommandType { get; set; } = CommandType.Text;
    public FbParameter Add(string paramName, FbDbType fbDbType)
    {
        FbParameter fbParameter = new FbParameter() { ParameterName = paramName, FbDbType = fbDbType };
        _parameterList.Add(fbParameter);
        return fbParameter;
    }
    public List<FbParameter> GetFbParameters()
    {
        return _parameterList;
    }

    public void ClearParameters()
    {
        // Replaces the list rather than emptying it, so lists returned earlier by GetFbParameters
        // keep their items.
        _parameterList = new List<FbParameter>();
    }
}
