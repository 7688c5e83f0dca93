<?xml version="1.0" encoding="UTF-8"?>
<!-- The COVE original string: "|" then each leaf value of the comprobante in document order followed by "|",
     leaving out the firmaElectronica (certificado, cadenaOriginal, firma). Llamadas.EnviarCove loads it from the exe's folder. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:oxml="http://www.ventanillaunica.gob.mx/cove/ws/oxml/">
  <xsl:output method="text" encoding="UTF-8"/>
  <xsl:template match="/">
    <xsl:text>|</xsl:text>
    <xsl:for-each select="//oxml:comprobantes//*[not(*)][not(ancestor-or-self::oxml:firmaElectronica)]">
      <xsl:value-of select="."/>
      <xsl:text>|</xsl:text>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
