-- Substituto de um script de actualização da carteira da linha 13.0 (SCRIPT_13.0.0.0__13.0.0.1.ZIP);
-- em modo normal não é oferecido a uma carteira 12.x.
-- Tem de deixar SYS_CFG.versao na versão de destino: o ActualizadorGis confirma-o.
PRINT 'Carteira: 13.0.0.0 -> 13.0.0.1'
GO
INSERT INTO NOTAS_CARTEIRA (id, texto, autor) VALUES (4, 'Script 13.0.0.0 -> 13.0.0.1', 'ActualizadorGis')
GO
UPDATE SYS_CFG SET versao = '13.0.0.1'
GO
