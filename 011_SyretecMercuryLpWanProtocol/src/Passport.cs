/*
 * Parameter records that share a PassportParamType tag and an internal byte buffer; the subclasses
 * hold the value as a double, a boolean or a string.
 */
namespace Syretec.Mercury.LpWan.Protocol
{
    public class PassportParam
    {
        public PassportParamType ParamType;

        internal byte[] Data = new byte[0];
    }

    public class PassportDoubleParam : PassportParam
    {
        public double Value;

        public PassportDoubleParam(PassportParamType paramType)
        {
            ParamType = paramType;
        }
    }

    public class PassportBooleanParam : PassportParam
    {
        public bool Value;

        public PassportBooleanParam(PassportParamType paramType)
        {
            ParamType = paramType;
        }
    }


    public class PassportStringParam : PassportParam
    {
        /// <summary>
        /// Unlike the string fields of the configuration classes, this field has no initializer and
        /// is null until set.
        /// </summary>
        public string Value;

        public PassportStringParam(PassportParamType paramType)
        {
            ParamType = paramType;
        }
    }
}
