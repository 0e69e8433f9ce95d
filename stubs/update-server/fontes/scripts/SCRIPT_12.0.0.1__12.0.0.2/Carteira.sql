-- Substituto de um script de actualização da carteira (SCRIPT_12.0.0.1__12.0.0.2.ZIP).
-- Tem de deixar SYS_CFG.versao na versão de destino: o ActualizadorGis confirma-o.
PRINT 'Carteira: 12.0.0.1 -> 12.0.0.2'
GO
ALTER TABLE NOTAS_CARTEIRA ADD autor VARCHAR(50) NULL
GO
INSERT INTO NOTAS_CARTEIRA (id, texto, autor) VALUES (2, 'Script 12.0.0.1 -> 12.0.0.2', 'ActualizadorGis')
GO
PRINT '[ACTGISAVISO_INI]Reindexar a carteira depois de actualizar para 12.0.0.2[ACTGISAVISO_FIM]'
GO
UPDATE SYS_CFG SET versao = '12.0.0.2'
GO
