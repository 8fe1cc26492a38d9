<?xml version="1.0" encoding="UTF-8"?>
<!-- A UBL 2 invoice (UN/CEFACT 380) as a plain HTML page with Dutch labels: number, issue date,
     supplier and customer, one row per invoice line and the payable total. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
  xmlns:cbc="urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2"
  xmlns:cac="urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2">
  <xsl:output method="html" encoding="UTF-8"/>

  <xsl:template match="/*">
    <html>
      <head><title>Factuur <xsl:value-of select="cbc:ID"/></title></head>
      <body>
        <h1>Factuur <xsl:value-of select="cbc:ID"/></h1>
        <p>Factuurdatum: <xsl:value-of select="cbc:IssueDate"/></p>
        <p>Leverancier: <xsl:apply-templates select="cac:AccountingSupplierParty/cac:Party"/></p>
        <p>Klant: <xsl:apply-templates select="cac:AccountingCustomerParty/cac:Party"/></p>
        <table border="1" cellpadding="4">
          <tr><th>Omschrijving</th><th>Aantal</th><th>Bedrag</th></tr>
          <xsl:for-each select="cac:InvoiceLine">
            <tr>
              <td><xsl:value-of select="(cac:Item/cbc:Description | cac:Item/cbc:Name)[1]"/></td>
              <td><xsl:value-of select="cbc:InvoicedQuantity"/></td>
              <td><xsl:value-of select="concat(cbc:LineExtensionAmount, ' ', cbc:LineExtensionAmount/@currencyID)"/></td>
            </tr>
          </xsl:for-each>
        </table>
        <p><b>Te betalen: <xsl:value-of select="concat(cac:LegalMonetaryTotal/cbc:PayableAmount, ' ', cac:LegalMonetaryTotal/cbc:PayableAmount/@currencyID)"/></b></p>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="cac:Party">
    <xsl:value-of select="(cac:PartyName/cbc:Name | cac:PartyLegalEntity/cbc:RegistrationName)[1]"/>
  </xsl:template>
</xsl:stylesheet>
