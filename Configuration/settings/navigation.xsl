<?xml version="1.0" encoding="utf-8"?>
<!-- navigation.aspx: the FEHost tree (feconfig-FE.xml) as tree view XML: Text from Name, Href the page's URL
     (site-relative: the Path attributes of the node and its ancestors, then Page). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:template match="/Tree">
    <Tree><xsl:apply-templates select="Node" /></Tree>
  </xsl:template>
  <xsl:template match="Node">
    <Node Text="{@Name}">
      <xsl:attribute name="Href">
        <xsl:for-each select="ancestor-or-self::Node[@Path]"><xsl:value-of select="@Path" />/</xsl:for-each>
        <xsl:value-of select="@Page" />
      </xsl:attribute>
      <xsl:apply-templates select="Node" />
    </Node>
  </xsl:template>
</xsl:stylesheet>
