-- Substituto do CheckGIS.SQL do servidor de actualizações: verificação simples de uma carteira,
-- corrida pelo ActualizadorGis no fim da actualização (SQL portável para o substituto do SQL Server).
PRINT 'CheckGIS: a verificar a carteira'
GO
SELECT COUNT(*) AS registos FROM SYS_CFG
GO
SELECT versao FROM SYS_CFG
GO
