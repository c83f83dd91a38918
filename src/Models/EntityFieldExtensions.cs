/*
 * Maps an entity field's SQL type name to the C# type name used for it, taking keywords and
 * identifier names from Roslyn's SyntaxFactory.
 */
using System;
using Microsoft.CodeAnalysis.CSharp;
using UiPath.DataService.Core.Models;
using UiPath.Studio.Contracts.LocalizationResources;

namespace UiPath.Studio.Entities.Models
{
    public static class EntityFieldExtensions
    {
        public static string GetDotNetTypeName(this EntityField field)
        {
            // Matching is exact and case-sensitive, so "int" falls to the default. The field and
            // its SqlType must not be null, because they are dereferenced before any check.
            switch (field.SqlType.Name)
            {
                case "INT":
                    return SyntaxFactory.Token(kind: SyntaxKind.IntKeyword).ToString();
                case "BIGINT":
                    return SyntaxFactory.Token(kind: SyntaxKind.LongKeyword).ToString();
                case "FLOAT":
                    return SyntaxFactory.Token(kind: SyntaxKind.DoubleKeyword).ToString();
                case "DECIMAL":
                    return SyntaxFactory.Token(kind: SyntaxKind.DecimalKeyword).ToString();
                case "BIT":
                    return SyntaxFactory.Token(kind: SyntaxKind.BoolKeyword).ToString();
                case "DATE":
                    return SyntaxFactory.IdentifierName(nameof(DateTime)).ToString();
                case "DATETIMEOFFSET":
                    return SyntaxFactory.IdentifierName(nameof(DateTimeOffset)).ToString();
                case "UNIQUEIDENTIFIER":
                    // A field that references another entity becomes that entity's name; for
                    // example, a reference to Customer yields "Customer". Any other
                    // UNIQUEIDENTIFIER becomes Guid.
                    return !string.IsNullOrEmpty(field?.ReferenceEntity?.Name) ? field.ReferenceEntity.Name : SyntaxFactory.IdentifierName(nameof(Guid)).ToString();
                case "NVARCHAR":
                    // Attachment fields map to the localized attachment type name instead of
                    // string.
                    return !field.IsAttachment ? SyntaxFactory.Token(kind: SyntaxKind.StringKeyword).ToString() : strings.Entities_Attachment;
                default:
                    // Unmapped SQL types yield null, which callers must handle.
                    return null;
            }
        }
    }
}
