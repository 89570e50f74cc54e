<?xml version="1.0" encoding="utf-8"?>
<!-- Sample file for the data-store stand-in (format: stubs/AdbTop.cs). -->
<adb top="9920caa4-7028-4307-8d4a-4d0fc3e3c155">
  <record type="AdbFlowsheet" guid="9920caa4-7028-4307-8d4a-4d0fc3e3c155" output="0">
    <field name="Description">Methane and water separation, two-stage flash at reduced pressure</field>
    <field name="Temperature" unit="1" out="1">318.15</field>
    <field name="Pressure" unit="2">250.5</field>
    <field name="Stages">2</field>
    <field name="Trays"/>
    <field name="Converged">true</field>
    <field name="Active">false</field>
    <field name="Feed" ref="8f530cd8-6346-4d08-8235-b73a7b4cec92"/>
    <field name="Product"/>
    <field name="Properties" ref="dbe3543a-5ede-46a5-bf88-8803ea3771e2"/>
    <field name="Duty">
      <item key="Specified">1500</item>
      <item key="Calculated">1523.5</item>
    </field>
    <field name="Components">
      <item key="WATER" ref="7ec8d5f9-68d0-4527-b26e-dc1bef18d109"/>
      <item key="METHANE" ref="7466e1a9-1ae6-49c8-8b33-ec26421837a9"/>
    </field>
  </record>
  <record type="AdbStream" guid="8f530cd8-6346-4d08-8235-b73a7b4cec92" output="1">
    <field name="MassFlow" unit="3">2.5</field>
  </record>
  <record type="AdbPropertyHolder" guid="dbe3543a-5ede-46a5-bf88-8803ea3771e2">
    <property Name="TEMP" Substream="MIXED" Phase="Vapor" Value="318.15" Units="K" UnitRow="1"/>
    <property Name="MOLEFRAC" Substream="MIXED" Phase="Liquid" WetDry="Wet" Component="b3a1c2d4-5e6f-4a7b-8c9d-0e1f2a3b4c5d" PressureBasis="101.325" LVPct="5" Value="0.25"/>
  </record>
  <record type="AdbComponent" guid="7ec8d5f9-68d0-4527-b26e-dc1bef18d109">
    <field name="ID">WATER</field>
  </record>
  <record type="AdbComponent" guid="7466e1a9-1ae6-49c8-8b33-ec26421837a9">
    <field name="ID">METHANE</field>
  </record>
  <record type="AdbComponent" guid="b3a1c2d4-5e6f-4a7b-8c9d-0e1f2a3b4c5d">
    <field name="ID">NITROGEN</field>
  </record>
  <record type="AdbStream" guid="2878369a-5800-43ca-b125-680a75fd7794">
    <field name="MassFlow" unit="3">0.1</field>
  </record>
</adb>
