-- Substituto de um script extra (scriptsextra.txt): corre em cada carteira depois dos scripts da
-- versão, em todas as actualizações, por isso não altera nada.
PRINT 'Script extra: manutencao da carteira'
GO
SELECT versao FROM SYS_CFG
GO
