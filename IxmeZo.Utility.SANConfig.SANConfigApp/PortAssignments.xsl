<?xml version="1.0" encoding="utf-8"?>
<!-- iSCSI port assignments report of one K2 system: its /SAN document as an HTML table, one row
     per device with the iSCSI settings (bridge ports and targets) found in its configuration. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/SAN">
    <html>
      <head><title>iSCSI Assignments - <xsl:value-of select="@Label" /></title></head>
      <body>
        <h2>iSCSI Assignments - <xsl:value-of select="@Label" /></h2>
        <table border="1" cellpadding="4">
          <tr><th>Device</th><th>Type</th><th>Roles</th><th>iSCSI</th></tr>
          <xsl:for-each select="Device">
            <tr>
              <td><xsl:value-of select="@Hostname" /></td>
              <td><xsl:value-of select="@DeviceType" /></td>
              <td><xsl:for-each select="Roles/Role"><xsl:value-of select="@RoleType" /><xsl:text> </xsl:text></xsl:for-each></td>
              <td>
                <xsl:for-each select="DeviceConfiguration/*[contains(local-name(), 'iSCSI')]//@*">
                  <xsl:value-of select="local-name()" />=<xsl:value-of select="." /><br />
                </xsl:for-each>
              </td>
            </tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
