/*
 * Exercises EvroriaValidator on its own: the three input forms (file path with charset, text,
 * bytes) and the document types and schema it exposes. It also checks the error text left in
 * LastValidationErrors for bad input, malformed XML, unknown types and elements outside the
 * schema. Each validate call replaces LastValidationErrors and LastValidationEDocType, so
 * assertions read them right after the call they check.
 */
using System.Text;
using Xunit;

namespace Evroria.IxraRix.Tests
{
    public class ValidatorTests
    {
        private const string Type = "fe-solicitud-internet-client-v2";

        /// <summary>
        /// Runs once with schema validation and once without; a valid document must pass both ways.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ValidDocumentPassesFromFileTextAndBytes(bool validateSchema)
        {
            EvroriaValidator validator = new EvroriaValidator();
            byte[] bytes = Encoding.UTF8.GetBytes(TestData.EDoc(Type));
            string path = TestData.TempFile("doc.xml", bytes);

            Assert.True(validator.ValidateEDocumentFP(path, "utf-8", validateSchema), validator.LastValidationErrors);
            Assert.Equal(Type, validator.LastValidationEDocType);
            Assert.True(validator.ValidateEDocumentT(TestData.EDoc(Type), validateSchema), validator.LastValidationErrors);
            Assert.Equal(Type, validator.LastValidationEDocType);
            // UTF-8 bytes with a null charset pass as well.
            Assert.True(validator.ValidateEDocumentB(bytes, null, validateSchema), validator.LastValidationErrors);
            Assert.Equal(Type, validator.LastValidationEDocType);
            // After the last successful call the error text is empty, not null.
            Assert.Equal(string.Empty, validator.LastValidationErrors);
        }

        [Fact]
        public void SchemaTypesDefinitionAndVersionComeFromTheEmbeddedSchema()
        {
            EvroriaValidator validator = new EvroriaValidator();
            // The types are expected as one pipe-separated string in exactly this order.
            Assert.Equal("fe-solicitud-internet|fe-solicitud-internet-client|fe-solicitud-internet-client-v2|fe-solicitud-internet-v2", validator.ValidEDocTypes);
            Assert.Contains("<xsd:schema", validator.EDocSchemaDef);
            // The version is checked by finding it as a version attribute inside the schema
            // definition text.
            Assert.Contains("version=\"" + validator.EDocSchemaVer + "\"", validator.EDocSchemaDef);
            Assert.False(string.IsNullOrEmpty(validator.EDocSchemaVer));
        }

        [Fact]
        public void InputErrorsAreReported()
        {
            EvroriaValidator validator = new EvroriaValidator();

            // Blank or empty input is reported by naming the parameter that was blank or empty.
            Assert.False(validator.ValidateEDocumentFP(" ", "utf-8", true));
            Assert.Contains("docFilePath", validator.LastValidationErrors);
            Assert.False(validator.ValidateEDocumentT("", true));
            Assert.Contains("docText", validator.LastValidationErrors);
            Assert.False(validator.ValidateEDocumentB(new byte[0], "utf-8", true));
            Assert.Contains("docContent", validator.LastValidationErrors);

            string missing = TestData.TempFile("missing.xml", null);
            // A path to a file that was never written is reported as not existing.
            Assert.False(validator.ValidateEDocumentFP(missing, "utf-8", true));
            Assert.Contains("does not exist", validator.LastValidationErrors);

            // An unknown charset name fails with a message that quotes it.
            Assert.False(validator.ValidateEDocumentB(Encoding.UTF8.GetBytes(TestData.EDoc(Type)), "no-such-charset", true));
            Assert.Contains("'no-such-charset' is not supported", validator.LastValidationErrors);
        }

        [Fact]
        public void MalformedXmlReportsLineAndPosition()
        {
            EvroriaValidator validator = new EvroriaValidator();
            Assert.False(validator.ValidateEDocumentT("<EDoc>\n  <TipoDocumento>x</Tipo>\n</EDoc>", false));
            Assert.StartsWith("Invalid XML, at line 2, position ", validator.LastValidationErrors);
            Assert.Null(validator.LastValidationEDocType);
        }

        [Fact]
        public void UnknownTypeFailsWithAndWithoutSchemaValidation()
        {
            EvroriaValidator validator = new EvroriaValidator();
            string doc = TestData.EDoc("fe-unknown");

            Assert.False(validator.ValidateEDocumentT(doc, false));
            Assert.Contains("invalid document type (fe-unknown)", validator.LastValidationErrors);

            Assert.False(validator.ValidateEDocumentT(doc, true));
            Assert.StartsWith("Invalid XML, at line 3", validator.LastValidationErrors);
            Assert.Contains("TipoDocumento", validator.LastValidationErrors);
            // The static IsValidEDocType gives the same answer without a validator instance.
            Assert.False(EvroriaValidator.IsValidEDocType("fe-unknown"));
        }

        [Fact]
        public void SchemaValidationRejectsAnElementTheSchemaDoesNotHold()
        {
            EvroriaValidator validator = new EvroriaValidator();
            string doc = TestData.EDoc(Type).Replace("</EDoc>", "<Extra/></EDoc>");

            // The extra element is well-formed, so the document fails only once the schema is
            // applied.
            Assert.True(validator.ValidateEDocumentT(doc, false), validator.LastValidationErrors);
            Assert.False(validator.ValidateEDocumentT(doc, true));
            Assert.Contains("Extra", validator.LastValidationErrors);
        }
    }
}
