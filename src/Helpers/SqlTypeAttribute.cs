using System;

namespace Ralvenor.Helpers
{
    // Atributo para especificar el tipo SQL de una propiedad
    public class SqlTypeAttribute : Attribute
    {
        public string SqlType { get; set; }

        public SqlTypeAttribute(string sqlType)
        {
            SqlType = sqlType;
        }
    }

    // Atributo para marcar propiedades que son IDENTITY
    [AttributeUsage(AttributeTargets.Property)]
    public class IdentityAttribute : Attribute
    {
    }

    // Atributo para marcar propiedades que deben tener restricción UNIQUE
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class UniqueAttribute : Attribute
    {
        /// <summary>
        /// When null, CreateTableFromModel names the constraint UQ_&lt;table&gt;_&lt;column&gt;.
        /// </summary>
        public string ConstraintName { get; set; }
        
        public UniqueAttribute(string constraintName = null)
        {
            ConstraintName = constraintName;
        }
    }
}
